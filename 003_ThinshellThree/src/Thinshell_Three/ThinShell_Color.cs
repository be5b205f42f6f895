/*
 * Holds one named color theme as four color strings, kept as text so XAML can bind to them. The
 * constructor fills all five values at once.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace Thinshell_Three
{
    public class ThinShell_Color
    {

        #region String properties for binding XAMl
        public string ThemeName { get; set; }
        public string bgColor1 { get; set; } // Background color
        public string bgColor2 { get; set; } // Launcher color
        public string fgColor1 { get; set; } // Console color
        public string fgColor2 { get; set; } // Launcher Text Color
        #endregion


        /// <summary>
        /// The values are stored exactly as given, with no parsing or check, so a null or badly
        /// formed color string only shows up where a binding uses it.
        /// </summary>
        public ThinShell_Color(string _name, string _bgColor1, string _bgColor2, string _fgColor1, string _fgColor2)
        {
            ThemeName = _name;
            bgColor1 = _bgColor1;
            bgColor2 = _bgColor2;
            fgColor1 = _fgColor1;
            fgColor2 = _fgColor2;
        }
    }
}
