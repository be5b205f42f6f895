using System;
using System.Linq;
using System.Windows.Input;
using System.Reflection;

namespace Thinshell_Three
{
    public static class InkInputHelper
    {
        /// <summary>
        /// Detaches every tablet device from the framework's stylus handling by calling its
        /// non-public members through reflection. It does nothing when no tablets are present.
        /// </summary>
        public static void DisableWPFTabletSupport()
        {
            // Get a collection of the tablet devices for this window.  
            TabletDeviceCollection devices = Tablet.TabletDevices;

            if (devices.Count > 0)
            {
                // Get the Type of InputManager.
                Type inputManagerType = typeof(InputManager);

                // Call the StylusLogic method on the InputManager.Current instance.
                object stylusLogic = inputManagerType.InvokeMember("StylusLogic",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null,
                    InputManager.Current, null);

                // If the property returns null, there is nothing to detach from, so the devices
                // are left as they are.
                if (stylusLogic != null)
                {
                    // Get the type of the stylusLogic returned from the call to StylusLogic.
                    Type stylusLogicType = stylusLogic.GetType();

                    // Loop until there are no more devices to remove.
                    while (devices.Count > 0)
                    {
                        // Remove the first tablet device in the devices collection.
                        stylusLogicType.InvokeMember("OnTabletRemoved", 
                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, 
                            null, stylusLogic, new object[] { (uint)0 });
                    }
                }
            }
        }
    }
}
