using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;

namespace CynoTecVMware
{
    public static class InkInputHelper
    {
        //Be Sure to call the Disable method after the Onloaded event has occurred on your Form(Window).
        //Cooperative monitors and digitizers report themselves to Windows on startup as either touch or pen devices. 
        //Applications can exert an unpredictable influence on input from cooperative digitizers that report themselves as pens by disabling Windows Ink input. 
        //This call allows queries against the tablet Stack for Wisptis enabled pen devices and disables those devices.  Once we have a pen device we use the reflection API's to call the internal OnTabletRemove Method which disables that pen device. 

        public static void DisableWPFTabletSupport()
        {
            // Get a collection of the tablet devices for this window.  
            TabletDeviceCollection devices = System.Windows.Input.Tablet.TabletDevices;

            // With no tablet devices there is nothing to remove, and the reflection calls are
            // skipped.
            if (devices.Count > 0)
            {
                // Get the Type of InputManager.
                Type inputManagerType = typeof(System.Windows.Input.InputManager);

                // Call the StylusLogic method on the InputManager.Current instance.
                object stylusLogic = inputManagerType.InvokeMember("StylusLogic",
                        BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null,
                        InputManager.Current, null);

                // StylusLogic is a non-public WPF member, so a null result leaves tablet support
                // untouched instead of throwing.
                if (stylusLogic != null)
                {
                    // Get the type of the stylusLogic returned from the call to StylusLogic.
                    Type stylusLogicType = stylusLogic.GetType();

                    // Loop until there are no more devices to remove.
                    while (devices.Count > 0)
                    {
                        // Remove the Tablet Device.
                        stylusLogicType.InvokeMember("OnTabletRemoved",
                            BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null,
                            stylusLogic, new object[] { (uint)0 });


                    }
                }
            }
        }

    }
}
