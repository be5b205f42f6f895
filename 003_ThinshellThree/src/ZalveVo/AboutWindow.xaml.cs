/*
 * Shows the About window, which closes only when its Close button is pressed.
 */
namespace ZalveVo {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window {
        public AboutWindow() {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
