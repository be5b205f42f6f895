/*
 * Carries the CitrixResource that a tile wants opened along a bubbling routed event, so page
 * handlers can launch it straight from the event arguments.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Xml.XPath;
using System.Windows.Threading;
using CShellApp;
using System.Security.Cryptography.X509Certificates;


namespace Thinshell_Three.Citrix
{
    public class CitrixICARoutedEventArgs : System.Windows.RoutedEventArgs
    {
        public CitrixResource resource
        {
            get;
            set;
        }

        public CitrixICARoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}
