namespace Thinshell_Three.Citrix
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for CitrixResourceTileContainer.xaml
    /// </summary>
    public partial class CitrixResourceTileContainer : UserControl
    {
        /// <summary>
        /// True when the inner ItemsControl shows any items, whether added directly or bound
        /// through ItemsSource.
        /// </summary>
        public bool hasItems
        {
            get
            {
                return this.tileContainerControl.HasItems;
            }
        }

        public CitrixResourceTileContainer()
        {
            InitializeComponent();
        }
    }
}
