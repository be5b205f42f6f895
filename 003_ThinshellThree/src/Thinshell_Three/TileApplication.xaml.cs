using System.Windows;
using System.Windows.Controls;
using Thinshell_Three.Citrix;

namespace Thinshell_Three
{
    /// <summary>
    /// The tile of one application.
    /// </summary>
    public partial class TileApplication : UserControl
    {
        /// <summary>
        /// Raised before an auto launch that waits for the network or the Internet; the same event as the Citrix
        /// tile's, so one handler serves both.
        /// </summary>
        public static readonly RoutedEvent AutoStartRoutedEvent = CitrixTile.AutoStartRoutedEvent.AddOwner(typeof(TileApplication));

        public TileApplication()
        {
            InitializeComponent();
        }
    }
}
