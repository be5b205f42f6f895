// Stand-in: a small replacement for the maker's Windows wrapper that the shell uses to tell whether the user is an
// administrator and to log off, restart or shut down after a session. On Windows it does that through the Windows
// API; on any other system the three power calls do nothing, so a build or test machine is never powered off.
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace clr_hpwinapi
{
    public class Managedhpwinapi : IDisposable
    {
        private const uint EWX_LOGOFF = 0x0;
        private const uint EWX_SHUTDOWN = 0x1;
        private const uint EWX_REBOOT = 0x2;
        private const uint EWX_POWEROFF = 0x8;
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const uint TOKEN_QUERY = 0x8;
        private const uint SE_PRIVILEGE_ENABLED = 0x2;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokenPrivilege
        {
            public int Count;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(uint flags, uint reason);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivilege state, int length, IntPtr previous, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        public bool isAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public void logOff()
        {
            ExitWindows(EWX_LOGOFF);
        }

        public void reboot()
        {
            ExitWindows(EWX_REBOOT);
        }

        public void shutDown()
        {
            ExitWindows(EWX_SHUTDOWN | EWX_POWEROFF);
        }

        private static void ExitWindows(uint flags)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            // Restart and shut down need the shutdown privilege enabled in the process token.
            if (flags != EWX_LOGOFF && OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out IntPtr token))
            {
                TokenPrivilege privilege = new TokenPrivilege { Count = 1, Attributes = SE_PRIVILEGE_ENABLED };
                if (LookupPrivilegeValue(null, "SeShutdownPrivilege", out privilege.Luid))
                {
                    AdjustTokenPrivileges(token, false, ref privilege, 0, IntPtr.Zero, IntPtr.Zero);
                }
                CloseHandle(token);
            }
            ExitWindowsEx(flags, 0);
        }

        public void Dispose()
        {
        }
    }
}
