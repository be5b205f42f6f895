/*
 * Holds a shared constant string and a parameterless void callback type.
 */
using Microsoft.Win32;
using System.Windows;

namespace Thinshell_Three
{
    public static class QUATAZOProperties
    {
        public const string companyName = "IXVEVO";
    }

    public delegate void NotifyParentDelegate();
}
