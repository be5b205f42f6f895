// Stand-in: the COM interface of the Windows touch keyboard's InputPanelConfiguration class (an OS component,
// declared in the Windows SDK's inputpanelconfiguration.h). The plug-ins create the class by its CLSID and call
// the one method below; where the class is missing, their try/catch skips it.
using System.Runtime.InteropServices;

namespace inputpanelconfiguration
{
    [ComImport]
    [Guid("41C81592-514C-48BD-A22E-E6AF638521A6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface InputPanelConfiguration
    {
        void EnableFocusTracking();
    }
}
