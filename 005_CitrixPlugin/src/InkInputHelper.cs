using System;
using System.Reflection;
using System.Windows.Input;

namespace CitrixPlugin
{
    public static class InkInputHelper
    {
        /// <summary>
        /// Removes every tablet device from WPF's internal stylus handling through private
        /// reflection members, so the window stops using WPF tablet input. Callers wrap this in
        /// try/catch because those members may not exist.
        /// </summary>
        public static void DisableWPFTabletSupport()
        {
            //Get a collection of the tablet devices for this window.  
            TabletDeviceCollection devices = Tablet.TabletDevices;

            // With no tablet devices there is nothing to remove, and the reflection is skipped.
            if (devices.Count > 0)
            {
                //Get the Type of InputManager.
                Type inputManagerType = typeof(InputManager);

                //Call the StylusLogic property on the InputManager.Current instance.
                object stylusLogic = inputManagerType.InvokeMember("StylusLogic",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty,
                    null, InputManager.Current, null);

                // A null here means the private property returned nothing, so no device can be
                // removed.
                if (stylusLogic != null)
                {
                    //Get the Type of the StylusLogic.
                    Type stylusLogicType = stylusLogic.GetType();

                    //Loop until there are no more devices to remove.
                    while (devices.Count > 0)
                    {
                        //Invoke the OnTabletRemoved method to remove the first device.  
                        //This should be called once per device.
                        stylusLogicType.InvokeMember("OnTabletRemoved",
                            BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                            null, stylusLogic, new object[] { (uint)0 });
                    }
                }
            }
        }
    }
}
