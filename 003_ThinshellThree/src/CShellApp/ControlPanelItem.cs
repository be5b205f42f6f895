global using cpl = CShellApp.ControlPanelItem;

using System.Windows;
using System.Windows.Controls;

namespace CShellApp
{
    /// <summary>
    /// This is a control panel object used to represent an item to be used in defaults 
    /// </summary>
    public class ControlPanelItem : AppItem
    {
        /// <summary>
        /// pName is kept only on this subclass as propertyName. The other values go to AppItem,
        /// with the generic control panel icon as the default.
        /// </summary>
        public ControlPanelItem(string location, string name, string pName, string args, string icon_path = @"Images/CPLGeneric.xaml")
            : base(location, name, args, icon_path)
        {
            propertyName = pName;
        }

        public string propertyName { get; set; }
    }
}
