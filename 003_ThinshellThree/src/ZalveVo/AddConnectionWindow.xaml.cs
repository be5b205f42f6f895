/*
 * A dialog that asks for a new connection and returns its protocol and connection text to the
 * caller.
 */
namespace ZalveVo {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AddConnectionWindow.xaml
    /// </summary>
    public partial class AddConnectionWindow : Window {
        public string protocolProperty { get; set; }
        public string connectionProperty { get; set; }

        public AddConnectionWindow() {
            InitializeComponent();
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e) {
            // The protocol is taken from the label text, and the connection is the raw text box
            // input.
            protocolProperty = proLabel.Content.ToString();
            connectionProperty = connectionTextBox.Text;
            // Setting DialogResult to true makes ShowDialog return true, so the caller knows the
            // two properties are filled in.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            // This closes without setting DialogResult, so ShowDialog returns false and both
            // properties keep their previous values.
            Close();
        }
    }
}
