/*
 * Window that shows a low-battery message across the full width of the primary screen, with a
 * button that closes it. Battery creates it, calls SetBatteryLevel to fill the text, then shows
 * it.
 */
using CShellApp;
using System;
using System.Windows;
using System.ComponentModel;

namespace Thinshell_Three
{
    /// <summary>
    /// Interaction logic for BatteryWarning.xaml
    /// </summary>
    public partial class BatteryWarning : Window, INotifyPropertyChanged
    {
        double winWidth;
        double winHeight;
        private string _batteryLevel = "";
        private string _batteryMessage = "";

        public string batteryLevel { get { return _batteryLevel; } set { _batteryLevel = value;} }

        public BatteryWarning(string bLevel = "")
        {
            InitializeComponent();

            // Screen size is captured at construction, and Window_Loaded applies the width.
            winWidth = SystemParameters.PrimaryScreenWidth;
            winHeight = SystemParameters.PrimaryScreenHeight;

            // A null argument keeps the empty default instead.
            if(bLevel != null)
            {
                batteryLevel = bLevel;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Stretching to the full primary-screen width and pinning the left edge at 0 makes the
            // window span the screen horizontally.
            this.Width = winWidth;
            this.Left = 0;
        }

        public void SetBatteryLevel(string bLevel)
        {
            // The first resource string is formatted with the level, such as "10", and the second
            // is appended unchanged. The text block is written directly rather than through a
            // binding, so this must be called after construction.
            _batteryMessage = String.Format(Thinshell_Three.Properties.Resources.BatteryWarning_msg1, bLevel) +
                Thinshell_Three.Properties.Resources.BatteryWarning_msg2;
            BatteryWarningTextBlock.Text = _batteryMessage;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
