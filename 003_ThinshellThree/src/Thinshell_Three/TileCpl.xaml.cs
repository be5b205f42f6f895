using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using CShellApp;

namespace Thinshell_Three
{
    /// <summary>
    /// The tile of one control-panel item the admin published: a click opens it (control.exe or a .cpl with its
    /// arguments, as the settings page builds them).
    /// </summary>
    public partial class TileCpl : UserControl
    {
        public TileCpl()
        {
            InitializeComponent();
        }

        private void Tile_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ControlPanelItem item = e.NewValue as ControlPanelItem;
            if (item != null)
            {
                IconBox.Child = TileIcon.Load(item.iconPath);
            }
        }

        private void TileButton_Click(object sender, RoutedEventArgs e)
        {
            ControlPanelItem item = DataContext as ControlPanelItem;
            try
            {
                if (item != null)
                {
                    Process.Start(item.location, item.args);
                }
            }
            catch
            {
            }
        }
    }
}
