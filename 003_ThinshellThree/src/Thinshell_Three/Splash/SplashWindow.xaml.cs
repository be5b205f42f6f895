/*
 * Shows the loading control in a window, passing splash text through to it and letting buttons
 * stop or restart its animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Thinshell_Three.Splash
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        private String splashText;

        public SplashWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        public void SetSplashText(String text)
        {
            this.loadingControl.SetSplashText(text);
        }

        private void StopAnimation_Click(object sender, RoutedEventArgs e)
        {
            // Only halts the cycle after the storyboard now playing completes.
            this.loadingControl.EndAnimation();
        }

        private void StartAnimation_Click(object sender, RoutedEventArgs e)
        {
            // After a stop, this plays the first storyboard once, since the control's flag stays
            // off.
            this.loadingControl.StartAnimation();
        }

    }
}
