/*
 * Hosts a looping three-storyboard loading animation and exposes text that the control's bindings
 * can read. On load the control makes itself its own data context, looks up storyboards "story1"
 * to "story3" and begins the first. The completion handlers start another storyboard (s2, s3, then
 * s1) each time while isAnimationOn is true, so the three can run as a cycle. Clearing the flag
 * does not interrupt the running storyboard; it only keeps the next one from starting.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Thinshell_Three.Splash
{
    /// <summary>
    /// Interaction logic for LoadingControl.xaml
    /// </summary>
    public partial class LoadingControl : UserControl, INotifyPropertyChanged
    {
        private String loadingText;
        /// <summary>
        /// Raises PropertyChanged on every set, so bound elements refresh even when the same text
        /// is assigned again.
        /// </summary>
        public String LoadingText
        {
            set { loadingText = value; NotifyPropertyChanged("LoadingText"); }
            get { return loadingText; }
        }

        private bool isAnimationOn;

        private Storyboard s1, s2, s3;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public LoadingControl()
        {
            this.InitializeComponent();
            isAnimationOn = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting the data context to the control itself lets its bindings resolve
                // LoadingText against this instance.
                this.DataContext = this;
                s1 = (Storyboard)FindResource("story1");
                s2 = (Storyboard)FindResource("story2");
                s3 = (Storyboard)FindResource("story3");
                // If any lookup throws, the remaining steps are skipped and the exception is
                // swallowed, so s1 may stay null.
                this.StartAnimation();
            }
            catch { }
        }
        public void SetSplashText(String splashText)
        {
            this.LoadingText = splashText;
        }

        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            if (isAnimationOn)
                s2.Begin();

        }

        private void DoubleAnimation_Completed_1(object sender, EventArgs e)
        {
            if (isAnimationOn)
                s3.Begin();

        }

        private void DoubleAnimation_Completed_2(object sender, EventArgs e)
        {
            if (isAnimationOn)
                s1.Begin();
        }

        public void StartAnimation()
        {
            // The null check covers a call made before loading finishes or after the story1 lookup
            // failed.
            if (s1 != null)
                s1.Begin();
        }

        /// <summary>
        /// Because StartAnimation never sets the flag back to true, a restart after this call runs
        /// s1 once and the chain then stops.
        /// </summary>
        public void EndAnimation()
        {
            isAnimationOn = false;
        }

        public void SetAnimationOn(bool value)
        {
            this.isAnimationOn = value;
        }



    }

}
