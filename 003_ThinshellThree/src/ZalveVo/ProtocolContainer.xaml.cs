/*
 * Code-behind for a WPF user control whose only job is to load its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZalveVo;

namespace ZalveVo
{
    /// <summary>
    /// Interaction logic for ProtocolContainer.xaml
    /// </summary>
    public partial class ProtocolContainer : UserControl
    {
        public ProtocolContainer()
        {
            // Without this call, none of the elements declared in the markup are created.
            this.InitializeComponent();
        }
    }
}
