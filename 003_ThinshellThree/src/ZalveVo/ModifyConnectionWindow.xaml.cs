/*
 * A dialog that shows a connection's name and protocol by binding to its own properties, and tells
 * its caller through DialogResult whether the user confirmed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalveVo
{
    /// <summary>
    /// Interaction logic for ModifyConnectionWindow.xaml
    /// </summary>
    public partial class ModifyConnectionWindow : Window
    {
        public ModifyConnectionWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public ModifyConnectionWindow(string connection, string protocol, string status)
        {
            InitializeComponent();
            protocolName = protocol;
            connectionName = connection;
            // The properties are assigned before DataContext is set, so the bindings read the
            // passed-in values when they are evaluated.
            this.DataContext = this;
        }

        public string connectionName
        {
            get;
            set;
        }

        public string protocolName
        {
            get;
            set;
        }
        private void ModifyButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes without setting DialogResult, so ShowDialog returns true only through
            // this path.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
