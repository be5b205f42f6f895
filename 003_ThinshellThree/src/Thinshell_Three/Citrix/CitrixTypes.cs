using System;

namespace Thinshell_Three.Citrix
{
    /// <summary>
    /// How a profile logs on to the store: Full is user name and password.
    /// </summary>
    public enum LogonMethodType { Full = 0, SmartCard = 1, Windows = 2 }

    /// <summary>
    /// What follows the end of a Citrix session: CloseSession does nothing more.
    /// </summary>
    public enum ExitActionType { CloseSession = 0, LogOff = 1, Restart = 2, ShutDown = 3 }

    public enum DebugType { None = 0 }

    static class StringHelper
    {
        public static bool Contains(string source, string value, StringComparison comparison)
        {
            return source != null && value != null && source.IndexOf(value, comparison) >= 0;
        }
    }
}
