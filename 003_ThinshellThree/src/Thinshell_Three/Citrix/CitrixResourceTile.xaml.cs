using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Thinshell_Three.Citrix
{
    /// <summary>
    /// The tile of one published resource inside a Citrix profile's tile: its title and icon; a click asks for the
    /// resource to be launched.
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

        private void Tile_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CitrixResource resource = e.NewValue as CitrixResource;
            if (resource != null)
            {
                IconBox.Child = TileIcon.Load(resource.imageData);
                // The icon arrives after the resource is listed.
                resource.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "imageData")
                    {
                        Dispatcher.BeginInvoke(new Action(() => IconBox.Child = TileIcon.Load(resource.imageData)));
                    }
                };
            }
        }

        private void TileButton_Click(object sender, RoutedEventArgs e)
        {
            CitrixICARoutedEventArgs launch = new CitrixICARoutedEventArgs(CitrixICALaunchEvent, this);
            launch.resource = DataContext as CitrixResource;
            RaiseEvent(launch);
        }
    }
}
