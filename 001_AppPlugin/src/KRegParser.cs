using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.IO;

namespace AppPlugin
{

    public class KEY_VALUE
    {
        public String strKey;
        public String strValue;
        public String strValueType;
    }

    /// <summary>
    /// One INI section or registry key: its ordered values plus nested child sections, which form a
    /// tree.
    /// </summary>
    public class KIniSection
    {
        private List<KEY_VALUE> m_KeyValues;
        private List<KIniSection> m_ChildSection;
        private String m_strSectionName;

        public String GetSectionName() { return m_strSectionName; }

        public List<KEY_VALUE> GetAllKeyValues() { return m_KeyValues; }

        /// <summary>
        /// Keeps the caller's list itself, not a copy, so later changes to either list show in
        /// both.
        /// </summary>
        public void SetAllKeyValues(List<KEY_VALUE> kvList) { m_KeyValues = kvList; }

        public List<KIniSection> GetAllChildSections() { return m_ChildSection; }

        public KIniSection()
        {
            m_KeyValues = new List<KEY_VALUE>();
            m_ChildSection = new List<KIniSection>();
        }

        public void SetSectionName(String strSectionName) { m_strSectionName = strSectionName; }

        /// <summary>
        /// Appends without checking for an existing key, so duplicates can occur; SetValue is the
        /// replace-or-add path.
        /// </summary>
        public void AddKeyValue(String strKey, String strValue, String strValueType)
        {
            KEY_VALUE new_key_value = new KEY_VALUE();
            new_key_value.strKey = strKey;
            new_key_value.strValue = strValue;
            new_key_value.strValueType = strValueType;

            m_KeyValues.Add(new_key_value);
        }

        public void AddKeyValue(String strKey, String strValue)
        {
            AddKeyValue(strKey, strValue, "string");
        }


        public void AddChildSection(KIniSection childSection)
        {
            m_ChildSection.Add(childSection);
        }

        /// <summary>
        /// Key match ignores case and the first match wins; returns null when no key matches, which
        /// callers must tell apart from an empty value.
        /// </summary>
        public String GetValue(String strKey)
        {
            List<KEY_VALUE> _allKeyValues = GetAllKeyValues();
            for (int i = 0; i < _allKeyValues.Count(); i++)
            {
                KEY_VALUE _currentKeyValue = _allKeyValues.ElementAt(i);
                if (!String.IsNullOrEmpty(_currentKeyValue.strKey) &&
                    String.Compare(strKey, _currentKeyValue.strKey, true) == 0)
                {
                    return _currentKeyValue.strValue;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches only direct children, ignoring case; returns null when none match.
        /// </summary>
        public KIniSection GetChildSection(String sectionName)
        {
            foreach (KIniSection _currentSection in m_ChildSection)
            {
                if (String.Compare(_currentSection.GetSectionName(), sectionName, true) == 0)
                {
                    return _currentSection;
                }
            }
            return null;
        }

        public void SetValue(String strKey, String strValue)
        {
            SetValue(strKey, strValue, "string");
        }

        /// <summary>
        /// Updates the first key that matches, ignoring case, and overwrites its type too;
        /// otherwise appends a new entry.
        /// </summary>
        public void SetValue(String strKey, String strValue, String strType)
        {
            List<KEY_VALUE> _allKeyValues = GetAllKeyValues();
            foreach (KEY_VALUE _currentKeyValue in _allKeyValues)
            {
                if (String.Compare(strKey, _currentKeyValue.strKey, true) == 0)
                {
                    _currentKeyValue.strValue = strValue;
                    _currentKeyValue.strValueType = strType;
                    return;
                }
            }
            AddKeyValue(strKey, strValue, strType);
            return;
        }
    }

    /// <summary>
    /// 
    /// Class to write or read registry keys/values recursively from HKEY Node
    /// 
    /// </summary>
    public class KRegParser
    {
        /// <summary>
        /// We will save all the sections with their values
        /// </summary>
        protected List<KIniSection> m_Sections;

        /// <summary>
        /// We will save the current section (current section will be the subkey)
        /// </summary>
        private KIniSection m_pCurSection;

        /// <summary>
        /// Holds the top-level sections; m_pCurSection is the target for key=value lines while a
        /// file is parsed.
        /// </summary>
        public KRegParser()
        {
            m_Sections = new List<KIniSection>();
            m_pCurSection = null;
        }

        public void setSection(KIniSection kSec)
        {
            m_pCurSection = kSec;
        }

        public void loadRegistryKey(RegistryKey rootKey, String keyPath, String keyName)
        {
            loadRegistryKey(rootKey, keyPath, keyName, null);
        }



        /// <summary>
        /// load all the values of the registry key corresponding to "sectionName"
        /// </summary>
        /// <param name="rootKey">HKEY_CURRENT_USER  |  HKEY_LOCAL_MACHINE</param>
        /// <param name="keyPath">"Software\\" + strSoftwareName</param>
        /// <param name="keyName">registry key name</param>
        /// <param name="parentSection">we pass this argument in the recursion mode of this function
        /// it is the reference to the parent section during the load
        /// </param>
        public void loadRegistryKey(RegistryKey rootKey, String keyPath,
                                          String keyName, KIniSection parentSection)
        {
            // Any failure, such as a missing key leaving rKey null, is swallowed, so a bad subkey
            // is skipped silently while its siblings still load.
            try
            {
                //--open the registry key from registry--
                RegistryKey rKey = rootKey.OpenSubKey(keyPath);
                KIniSection newSection = new KIniSection();
                newSection.SetSectionName(keyName);

                //--if there is no parent section , then this new section is a root directive--
                if (parentSection == null)
                {
                    m_Sections.Add(newSection);
                }
                else
                //-- else the new section is a sub-directive of the parent section--
                {
                    parentSection.AddChildSection(newSection);
                }

                //--start loading values from registry and populating the current section--
                populateSectionValues(rKey, newSection);
                //--start loading sub-directive section --
                populateSectionChilds(rKey, newSection);

            }

            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// populate the records of the registry key to an instance of IniSection class
        /// </summary>
        /// <param name="rKey">registry key</param>
        /// <param name="section">instance of IniSection class</param>
        private void populateSectionValues(RegistryKey rKey, KIniSection section)
        {
            //--if there is no values to load in the registry key then return
            if (rKey.ValueCount > 0)
            {
                //--get the values names in this registry key--
                String[] arr_strValueNames = rKey.GetValueNames();
                // The type name is kept so writeValueToReg can restore the same RegistryValueKind;
                // kinds not listed fall back to "string".
                foreach (String strValueName in arr_strValueNames)
                {
                    //--get the value kind -> save it into the IniSection object-- so that later we know
                    //-- how we want to write it back to the registry
                    RegistryValueKind v_Kind = rKey.GetValueKind(strValueName);
                    String strValueType = "string";
                    switch (v_Kind)
                    {
                        case RegistryValueKind.DWord: { strValueType = "dword"; break; }
                        case RegistryValueKind.String: { strValueType = "string"; break; }
                        case RegistryValueKind.QWord: { strValueType = "qword"; break; }
                        case RegistryValueKind.MultiString: { strValueType = "multistring"; break; }
                        case RegistryValueKind.Binary: { strValueType = "binary"; break; }
                        default: { strValueType = "string"; break; }
                    }
                    // Each value is stored as its text, so it is caught on its own and one
                    // unreadable value does not stop the rest. A multi-string is kept as its
                    // strings joined by "\0" and binary data as hex bytes such as "01-FF".
                    try
                    {
                        Object data = rKey.GetValue(strValueName);
                        String strValue = data is String[] ? String.Join("\0", (String[])data) : data is byte[] ? BitConverter.ToString((byte[])data) : data.ToString();
                        section.AddKeyValue(strValueName, strValue, strValueType);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }


        /// <summary>
        /// load sub key from registry as a child section to the current section
        /// </summary>
        private void populateSectionChilds(RegistryKey rKey, KIniSection section)
        {
            if (rKey.SubKeyCount > 0)
            {
                //--get all subkey names --
                String[] arr_strSubKeyNames = rKey.GetSubKeyNames();
                foreach (String strSubKeyName in arr_strSubKeyNames)
                {
                    //--recursively load from registry--
                    loadRegistryKey(rKey, strSubKeyName, strSubKeyName, section);
                }
            }
        }


        /// <summary>
        /// write key values from INI Format file to Registry
        /// </summary>
        /// <param name="rKey">registry key</param>
        /// <param name="values">List of key values</param>
        private void writeValueToReg(RegistryKey rKey, List<KEY_VALUE> values)
        {
            // Type names compare case-insensitively, and unknown or null types write as String; a
            // value that fails to convert is skipped alone.
            foreach (KEY_VALUE _value in values)
            {
                try
                {
                    RegistryValueKind valueKind = RegistryValueKind.String;
                    if (String.Compare(_value.strValueType, "dword", true) == 0)
                    {
                        valueKind = RegistryValueKind.DWord;
                    }
                    else if (String.Compare(_value.strValueType, "qword", true) == 0)
                    {
                        valueKind = RegistryValueKind.QWord;
                    }
                    else if (String.Compare(_value.strValueType, "multistring", true) == 0)
                    {
                        valueKind = RegistryValueKind.MultiString;
                    }
                    else if (String.Compare(_value.strValueType, "binary", true) == 0)
                    {
                        valueKind = RegistryValueKind.Binary;
                    }
                    // Multi-strings and binary data go back from the text populateSectionValues made.
                    Object data = _value.strValue;
                    if (valueKind == RegistryValueKind.MultiString)
                        data = _value.strValue.Split('\0');
                    else if (valueKind == RegistryValueKind.Binary)
                        data = _value.strValue.Length == 0 ? new byte[0] : Array.ConvertAll(_value.strValue.Split('-'), b => Convert.ToByte(b, 16));
                    rKey.SetValue(_value.strKey, data, valueKind);
                }
                catch (Exception ex)
                {
                }
            }
        }



        private void writeSubkeyToReg(RegistryKey rKey, List<KIniSection> sections)
        {
            if (sections.Count > 0)
            {
                // A null key stops the whole level; a failed CreateSubKey leaves childKey null, so
                // that section's children are skipped at the next level.
                if (rKey == null) return;
                foreach (KIniSection _section in sections)
                {
                    RegistryKey childKey = null;
                    try
                    {
                        childKey = rKey.CreateSubKey(_section.GetSectionName());
                        writeValueToReg(childKey, _section.GetAllKeyValues());
                    }
                    catch (Exception ex)
                    {
                    }

                    List<KIniSection> childChildSections = _section.GetAllChildSections();
                    if (childChildSections.Count > 0)
                    {
                        writeSubkeyToReg(childKey, childChildSections);
                    }
                }
            }
        }

        /// <summary>
        /// recursively write all sections to REgistry
        /// </summary>
        public void writeToReg(RegistryKey rKey)
        {
            writeSubkeyToReg(rKey, m_Sections);
        }


        /// <summary>
        /// write values to .ini file
        /// </summary>
        private void writeValueToFile(StreamWriter sw, List<KEY_VALUE> values)
        {
            foreach (KEY_VALUE _value in values)
            {
                try
                {
                    // Null and empty values both write "key=", so reloading gives an empty string,
                    // not null.
                    if (String.IsNullOrEmpty(_value.strValue))
                    {
                        sw.WriteLine(_value.strKey + "=");
                    }
                    else
                        sw.WriteLine(_value.strKey + "=" + _value.strValue);
                }
                catch (Exception ex)
                {
                }
            }
        }



        /// <summary>
        /// recursively write all sections and child sections
        /// </summary>
        private void writeSectionsToFile(StreamWriter sw, List<KIniSection> sections, String parentSectionName)
        {
            // Nested sections write with the full path joined by backslashes, e.g. parent "A" and
            // child "B" give [A\B], which processLine splits back into the tree.
            if (sections.Count > 0)
            {
                foreach (KIniSection _section in sections)
                {
                    //--the section - sub-section format is : [Parent\ChildSection]
                    String currSectionName = "";
                    if (!String.IsNullOrEmpty(parentSectionName))
                    {
                        currSectionName = parentSectionName + "\\";
                    }
                    currSectionName += _section.GetSectionName();

                    try
                    {
                        sw.WriteLine("");
                        sw.WriteLine("[" + currSectionName + "]");
                        //--write all the key values --
                        writeValueToFile(sw, _section.GetAllKeyValues());
                    }
                    catch (Exception ex)
                    {
                    }

                    List<KIniSection> childChildSections = _section.GetAllChildSections();
                    if (childChildSections.Count > 0)
                    {
                        writeSectionsToFile(sw, childChildSections, currSectionName);
                    }
                }
            }
        }


        /// <summary>
        /// write all section to .ini file
        /// </summary>
        public void writeToFile(String filePath, Boolean append)
        {
            try
            {
                // Unicode matches the encoding loadFile reads with; a file written any other way
                // would not parse back.
                var sw = new StreamWriter(filePath, append, Encoding.Unicode);
                writeSectionsToFile(sw, m_Sections, null);
                sw.Close();
            }
            catch (Exception)
            {
                // The caller reports a file that could not be written.
                throw;
            }
        }

        /// <summary>
        /// write all sections to .ini file
        /// </summary>
        public void writeToFileCustom(String filePath, Boolean append, KIniSection ksec)
        {
            // Writes only the given section and its children, not the parser's top-level list.
            try
            {
                var sw = new StreamWriter(filePath, append, Encoding.Unicode);
                List<KIniSection> temp = new List<KIniSection>();
                temp.Add(ksec);
                writeSectionsToFile(sw, temp, null);
                sw.Close();
            }
            catch (Exception)
            {
                // The caller reports a file that could not be written.
                throw;
            }
        }
 

        /// <summary>
        /// Search for specific section in IniSections
        /// </summary>
        public KIniSection getSection(String sectionName, List<KIniSection> _sectionsL)
        {
            List<KIniSection> _sections;
            if (_sectionsL == null)
            {
                _sections = m_Sections;
            }
            else
            {
                _sections = _sectionsL;
            }

            foreach (KIniSection _section in _sections)
            {
                String _currSecName = _section.GetSectionName();
                if (!String.IsNullOrEmpty(_currSecName))
                {
                    if (String.Compare(_currSecName, sectionName, true) == 0)
                    {
                        return _section;
                    }
                }
            }
            return null;
        }


        public KIniSection getSection(String sectionName)
        {
            return getSection(sectionName, null);
        }


        /// <summary>
        /// process one valid line
        /// </summary>
        private void processLine(String line)
        {
            // Empty lines and lines starting with ';' or '#' are ignored; any parse error drops
            // only that line.
            try
            {
                //--if valid line--
                if (!String.IsNullOrEmpty(line) && !line.StartsWith(";") &&
                    !line.StartsWith("#"))
                {
                    //--if is a section definition--
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        List<KIniSection> _sectionsL = null;
                        String strRawSectionName = line.Substring(1, line.Length - 2);
                        //--if we have a parent section\child section--
                        if (strRawSectionName.Contains("\\"))
                        {
                            // Each path part is found or created under the previous one, e.g.
                            // [A\B] ensures top-level A, then child B of A, and B becomes current.
                            String[] arr_strSections = strRawSectionName.Split(new char[] { '\\' });
                            foreach (String strSectionName in arr_strSections)
                            {
                                m_pCurSection = getSection(strSectionName, _sectionsL);
                                if (m_pCurSection == null)
                                {
                                    m_pCurSection = new KIniSection();
                                    m_pCurSection.SetSectionName(strSectionName);
                                    if (_sectionsL == null)
                                    {
                                        m_Sections.Add(m_pCurSection);
                                    }
                                    else
                                    {
                                        _sectionsL.Add(m_pCurSection);
                                    }
                                }
                                //--the child section is the the parent section for the next iteration
                                _sectionsL = m_pCurSection.GetAllChildSections();
                            }
                        }
                        else
                        {
                            // A plain name always resolves among the top-level sections, since
                            // _sectionsL is still null here.
                            m_pCurSection = getSection(strRawSectionName, _sectionsL);
                            if (m_pCurSection == null)
                            {
                                m_pCurSection = new KIniSection();
                                m_pCurSection.SetSectionName(strRawSectionName);
                                m_Sections.Add(m_pCurSection);
                            }
                        }
                    }
                    //--if is a key value entry--
                    else
                    {
                        // Lines without '=' are dropped; the split is at the first '=', so "a=b=c"
                        // gives key "a" and value "b=c".
                        var nPos = line.IndexOf("=");
                        if (nPos < 0) return;
                        var strKey = line.Substring(0, nPos).Trim();
                        var strValue = line.Substring(nPos + 1, line.Length - nPos - 1).Trim();
                        // A key=value line before any section header finds no current section; the
                        // exception is caught and the line is lost.
                        this.m_pCurSection.AddKeyValue(strKey, strValue);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// load all the sections from .ini file
        /// </summary>
        public void loadFile(String filePath)
        {
            // Sections merge into the ones already loaded, so loading a second file adds to or
            // extends existing sections rather than replacing them.
            if (String.IsNullOrEmpty(filePath)) return;
            try
            {
                var sr = new StreamReader(filePath, Encoding.Unicode);
                while (!sr.EndOfStream)
                {
                    String line = sr.ReadLine();
                    if (!String.IsNullOrEmpty(line))
                    {
                        // Lines are trimmed first, so indented headers and comment markers are
                        // still recognised.
                        this.processLine(line.Trim());
                    }
                }
                sr.Close();
            }
            catch (Exception ex)
            {
            }
        }

        public List<KIniSection> GetAllSections()
        {
            return this.m_Sections;
        }

    }
}
