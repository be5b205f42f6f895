using System;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Windows.Input;

namespace AppPlugin
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }

    public static class InkInputHelper
    {
        /// <summary>
        /// Removes every tablet device from WPF's stylus handling by calling non-public members
        /// through reflection; it does nothing when no tablet devices are present.
        /// </summary>
        public static void DisableWPFTabletSupport()
        {

            // Get a collection of the tablet devices for this window.  
            TabletDeviceCollection devices = System.Windows.Input.Tablet.TabletDevices;

            if (devices.Count > 0)
            {

                // Get the Type of InputManager.
                Type inputManagerType = typeof(System.Windows.Input.InputManager);

                // Read the StylusLogic property of the InputManager.Current instance.
                object stylusLogic = inputManagerType.InvokeMember("StylusLogic",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty,
                    null, System.Windows.Input.InputManager.Current, null);

                // The property is read by name through reflection, so a null result means no
                // stylus logic was returned, and removal is skipped.
                if (stylusLogic != null)
                {
                    //Get the Type of the StylusLogic returned from the call to StylusLogic.
                    Type stylusLogicType = stylusLogic.GetType();

                    // Loop until there are no more devices to remove.
                    while (devices.Count > 0)
                    {
                        // Remove the first tablet device in the devices collection.
                        stylusLogicType.InvokeMember("OnTabletRemoved",
                            BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance,
                            null, stylusLogic, new object[] { (uint)0 });
                    }
                }
            }
        }
    }
}
