namespace Thinshell_Three
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for TileApplicationContainer.xaml
    /// </summary>
    public partial class TileApplicationContainer : UserControl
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

        public TileApplicationContainer()
        {
            InitializeComponent();
        }
    }
}
