using System;
using System.Windows;
using System.Windows.Controls;

namespace Thinshell_Three.Citrix
{
    /// <summary>
    /// The tile of one published resource inside a Citrix profile's tile.
    /// </summary>
    public partial class CitrixResourceTile : UserControl
    {
        /// <summary>
        /// Asks for a resource to be launched; the CitrixICARoutedEventArgs carry it.
        /// </summary>
        public static readonly RoutedEvent CitrixICALaunchEvent = EventManager.RegisterRoutedEvent("CitrixICALaunch", RoutingStrategy.Bubble, typeof(EventHandler<CitrixICARoutedEventArgs>), typeof(CitrixResourceTile));

        public CitrixResourceTile()
        {
            InitializeComponent();
        }
    }
}
