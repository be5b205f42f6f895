/*
 * Code-behind for a user control with no logic of its own; the constructor only loads the
 * control's XAML markup.
 */
using CShellApp;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace Thinshell_Three
{
    /// <summary>
    /// Interaction logic for AppPluginContainer.xaml
    /// </summary>
    public partial class AppPluginContainer : UserControl
    {
        public AppPluginContainer()
        {
            this.InitializeComponent();
        }
    }
}
