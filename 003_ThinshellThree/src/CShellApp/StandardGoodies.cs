/*
 * Declares a parameterless void callback type for the CShellApp namespace.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Management;

namespace CShellApp
{
    public delegate void NotifySettingsDelegate();
}
