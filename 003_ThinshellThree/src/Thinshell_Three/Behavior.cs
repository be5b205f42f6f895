namespace Thinshell_Three
{
    /// <summary>
    /// This class keeps track of when a behaivor has started and finished.
    /// </summary>
    public class Behavior
    {
        /// <summary>
        /// Each check is tracked as a pair: the Checking flag is set while the check runs, and the
        /// Checked flag once it has finished.
        /// </summary>
        public bool isSplashActive;

        public bool isNetworkBehaviorChecking;
        public bool isNetworkBehaviorChecked;

        public bool isInternetBehaviorChecking;
        public bool isInternetBehaviorChecked;

        /// <summary>
        /// The Checking flags are not assigned here and keep the bool default of false.
        /// </summary>
        public Behavior()
        {
            isSplashActive = false;
            isNetworkBehaviorChecked = false;
            isInternetBehaviorChecked = false;
        }

        public enum BehaviorType
        {
            Network = 0,
            Internet = 1
        }
    }
}
