/*
 * Reads and writes single key values in an INI file at the path given to the constructor, through
 * the wide-character forms of the Windows profile-string functions in kernel32.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;

namespace Ini
{
    public class IniFile
    {
        public string path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileStringW(string section, string key, string val, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileStringW(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // Any exception from the native call is swallowed and its return value is not checked,
            // so the caller gets no sign that a write did not happen.
            try
            {
                WritePrivateProfileStringW(Section, Key, Value, this.path);
            }
            catch (Exception)
            {
            }
        }
     

        public string IniReadValue(string Section, string Key)
        {
            // The buffer holds 255 characters and that size is passed as the limit, so a longer
            // value comes back truncated; a missing section or key returns the empty default.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileStringW(Section, Key, "", temp,
                                            255, this.path);
            return temp.ToString();

        }
    }
}
