/*
 * Mirrors a registry key tree or an INI-style text file as an in-memory tree of KIniSection nodes,
 * each holding ordered KEY_VALUE entries and child sections, and writes that tree back out to
 * either form. KRegParser keeps the root sections in m_Sections: loadRegistryKey and loadFile add
 * to them, and writeToReg, writeToFile and getSection read them. Loading from the registry
 * recurses through subkeys. Loading from a file feeds each trimmed line to processLine, which
 * keeps the section being filled in m_pCurSection, so key lines attach to the most recent header.
 * Errors are swallowed at each level, so a failing item is skipped instead of aborting the whole
 * load or write.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CitrixPlugin
{
    /// <summary>
    /// One entry of a section. Registry loading fills strValueType with "string", "dword", "qword",
    /// "multistring" or "binary", while entries parsed from a file always get "string".
    /// </summary>
    public class KEY_VALUE   
    {
        public string strKey;
        public string strValue;
        public string strValueType;
    }

    /// <summary>
    /// A named node of the tree. Keys keep insertion order, and AddKeyValue can create duplicates,
    /// of which lookups see only the first. The getters hand out the live lists, so adding to a
    /// returned list changes the section itself; processLine relies on this.
    /// </summary>
    public class KIniSection
    {
        private List<KEY_VALUE> m_KeyValues;
        private List<KIniSection> m_ChildSection;
        private string m_strSectionName;

        public string GetSectionName()
        {
            return m_strSectionName;
        }

        public List<KEY_VALUE> GetAllKeyValues()
        {
            return m_KeyValues;
        }

        public List<KIniSection> GetAllChildSections()
        {
            return m_ChildSection;
        }

        public KIniSection()
        {
            m_KeyValues = new List<KEY_VALUE>();
            m_ChildSection = new List<KIniSection>();
        }

        public void SetSectionName(string strSectionName)
        {
            m_strSectionName = strSectionName;
        }

        /// <summary>
        /// Always appends, even when the key already exists; SetValue is the method that replaces.
        /// </summary>
        public void AddKeyValue(string strKey, string strValue, string strValueType)
        {
            KEY_VALUE kv = new KEY_VALUE();
            kv.strKey = strKey;
            kv.strValue = strValue;
            kv.strValueType = strValueType;

            m_KeyValues.Add(kv);
        }

        public void AddKeyValue(string strKey, string strValue)
        {
            AddKeyValue(strKey, strValue, "string");
        }

        public void AddChildSection(KIniSection childSection)
        {
            m_ChildSection.Add(childSection);
        }

        /// <summary>
        /// Returns the value of the first key matching case-insensitively and skips entries with a
        /// null or empty key. Returns null when nothing matches, so a null result looks the same as
        /// a stored null value.
        /// </summary>
        public string GetValue(string strKey)
        {
            List<KEY_VALUE> keyValues = GetAllKeyValues();

            for(int i=0; i < keyValues.Count(); i++)
            {
                KEY_VALUE kv = keyValues.ElementAt(i);
                if(!string.IsNullOrEmpty(kv.strKey))
                {
                    if( string.Compare(strKey, kv.strKey, true) == 0 )
                        return kv.strValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches direct children only, not deeper descendants, and returns null when none
        /// matches.
        /// </summary>
        public KIniSection GetChildSection(string sectionName)
        {
            foreach(KIniSection sec in m_ChildSection)
            {
                if( string.Compare(sec.GetSectionName(), sectionName, true) == 0 )
                    return sec;
            }

            return null;
        }

        public void SetValue(string strKey, string strValue)
        {
            SetValue(strKey, strValue, "string");
        }

        /// <summary>
        /// Rewrites value and type of the first case-insensitive match and stops there; only when
        /// no key matches is a new entry appended. For example, SetValue("Port", "80") on a section
        /// holding "port" updates that entry and keeps its lowercase name.
        /// </summary>
        public void SetValue(string strKey, string strValue, string strType)
        {
            List<KEY_VALUE> keyValues = GetAllKeyValues();
            foreach(KEY_VALUE kv in keyValues)
            {
                if (string.Compare(strKey, kv.strKey, true) == 0)
                {
                    kv.strValue = strValue;
                    kv.strValueType = strType;
                    return;
                }
            }

            AddKeyValue(strKey, strValue, strType);
        }
    }

    /// <summary>
    /// Besides the root list it holds the cursor m_pCurSection, which only matters while loadFile
    /// runs. One instance can load several sources, and all of them accumulate in m_Sections.
    /// </summary>
    public class KRegParser
    {
        protected List<KIniSection> m_Sections;
        private KIniSection m_pCurSection;

        public KRegParser()
        {
            m_Sections = new List<KIniSection>();
            m_pCurSection = null;
        }

        public void loadRegistryKey(RegistryKey rootKey, string keyPath, string keyName)
        {
            loadRegistryKey(rootKey, keyPath, keyName, null);
        }

        public void setSectionList(List<KIniSection> sections)
        {
        }
    
        /// <summary>
        /// Opens keyPath under rootKey and records it as a section named keyName, under
        /// parentSection or among the roots when that is null. The section is attached before its
        /// contents are read, so a missing key still leaves an empty section once the exception is
        /// swallowed. Values are read before children, and each child re-enters this method with
        /// the current section as parent.
        /// </summary>
        public void loadRegistryKey(RegistryKey rootKey, string keyPath, string keyName, KIniSection parentSection)
        {
            try
            {
                RegistryKey openKey = rootKey.OpenSubKey(keyPath);

                KIniSection curSection = new KIniSection();
                curSection.SetSectionName(keyName);
            
                if(parentSection == null)
                    m_Sections.Add(curSection);
                else 
                    parentSection.AddChildSection(curSection);

                populateSectionValues(openKey, curSection);
                populateSectionChilds(openKey, curSection);
            }
            catch(Exception )
            {
            }
        }

        /// <summary>
        /// Value kinds not listed, such as expandable strings, get the label "string". A value that
        /// fails to read is skipped without affecting the others.
        /// </summary>
        private void populateSectionValues(RegistryKey rKey, KIniSection section)
        {
            if (rKey.ValueCount > 0)
            {
                string[] valueNames = rKey.GetValueNames();
                foreach (string valName in valueNames)
                {
                    RegistryValueKind valKind = rKey.GetValueKind(valName);

                    string val_type = "string";

                    switch (valKind)
                    {
                        case RegistryValueKind.DWord:
                            val_type = "dword";
                            break;
                        case RegistryValueKind.QWord:
                            val_type = "qword";
                            break;
                        case RegistryValueKind.MultiString:
                            val_type = "multistring";
                            break;
                        case RegistryValueKind.Binary:
                            val_type = "binary";
                            break;
                        default:
                            val_type = "string";
                            break;
                    }

                    try
                    {
                        // A multi-string is kept as its strings joined by "\0" and binary data as
                        // hex bytes such as "01-FF"; writeValueToReg turns them back.
                        object data = rKey.GetValue(valName);
                        // Other kinds go through ToString, so a DWord of 255 is stored as the text
                        // "255".
                        string value = data is string[] ? string.Join("\0", (string[])data) : data is byte[] ? BitConverter.ToString((byte[])data) : data.ToString();
                        section.AddKeyValue(valName, value, val_type);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Each subkey name serves as both relative path and section name, so the tree keeps the
        /// registry's nesting.
        /// </summary>
        private void populateSectionChilds(RegistryKey rKey, KIniSection section)
        {
            if (rKey.SubKeyCount > 0)
            {
                string[] subKeyNames = rKey.GetSubKeyNames();
                foreach (string keyName in subKeyNames)
                {
                    loadRegistryKey(rKey, keyName, keyName, section);
                }
            }
        }

        /// <summary>
        /// Maps each type label back to a registry kind case-insensitively, and any unknown label
        /// is written as a plain string. Each value is tried on its own, so one failure does not
        /// stop the rest.
        /// </summary>
        private void writeValueToReg(RegistryKey rKey, List<KEY_VALUE> values)
        {
            foreach(KEY_VALUE val in values)
            {
                try
                {
                    RegistryValueKind valKind = RegistryValueKind.String;
                    if(string.Compare(val.strValueType, "dword", true) == 0)
                        valKind = RegistryValueKind.DWord;
                    else if(string.Compare(val.strValueType, "qword", true) == 0)
                        valKind = RegistryValueKind.QWord;
                    else if(string.Compare(val.strValueType, "multistring", true) == 0)
                        valKind = RegistryValueKind.MultiString;
                    else if(string.Compare(val.strValueType, "binary", true) == 0)
                        valKind = RegistryValueKind.Binary;

                    object data = val.strValue;
                    // An empty binary string yields an empty array instead of failing in
                    // Convert.ToByte; otherwise "01-FF" splits on "-" into the bytes 0x01 and
                    // 0xFF.
                    if (valKind == RegistryValueKind.MultiString)
                        data = val.strValue.Split('\0');
                    else if (valKind == RegistryValueKind.Binary)
                        data = val.strValue.Length == 0 ? new byte[0] : Array.ConvertAll(val.strValue.Split('-'), b => Convert.ToByte(b, 16));
                    rKey.SetValue(val.strKey, data, valKind);

                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// If CreateSubKey throws, openKey stays null and the recursive call returns at the null
        /// check. That section's whole subtree is skipped, while its siblings are still written.
        /// </summary>
        private void writeSubkeyToReg(RegistryKey rKey, List<KIniSection> sections)
        {
            if( sections.Count > 0 )
            {
                if (rKey == null) return;

                foreach (KIniSection sec in sections)
                {
                    RegistryKey openKey = null;
                    try
                    {
                        openKey = rKey.CreateSubKey(sec.GetSectionName());

                        writeValueToReg(openKey, sec.GetAllKeyValues());
                    }
                    catch(Exception)
                    {
                    }

                    List<KIniSection> childSections = sec.GetAllChildSections();
                    if(childSections.Count > 0)
                    {
                        writeSubkeyToReg(openKey, childSections);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every root section as a subkey of rKey, which must be open for writing.
        /// </summary>
        public void writeToReg(RegistryKey rKey)
        {
            writeSubkeyToReg(rKey, m_Sections);
        }

        /// <summary>
        /// A null or empty value is written as "key=", which a reload reads back as an empty
        /// string.
        /// </summary>
        private void writeValueToFile(StreamWriter sw, List<KEY_VALUE> values)
        {
            foreach (KEY_VALUE val in values)
            {
                try
                {
                    if (string.IsNullOrEmpty(val.strValue))
                        sw.WriteLine(val.strKey + "=");
                    else
                        sw.WriteLine(val.strKey + "=" + val.strValue);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Each section gets a blank line and a header holding its full path, built by joining
        /// parentSectionName and its own name with a backslash, and its children follow its values.
        /// A root A with child B gives [A], A's keys, then [A\B] and B's keys, which processLine
        /// splits back into the same nesting.
        /// </summary>
        private void writeSectionsToFile(StreamWriter sw, List<KIniSection> sections, string parentSectionName)
        {
            if (sections.Count > 0)
            {
                foreach (KIniSection sec in sections)
                {
                    string sectionName = "";
                    if (!string.IsNullOrEmpty(parentSectionName))
                        sectionName = parentSectionName + "\\";

                    sectionName += sec.GetSectionName();

                    try
                    {
                        sw.WriteLine("");
                        sw.WriteLine("[" + sectionName + "]");

                        writeValueToFile(sw, sec.GetAllKeyValues());
                    }
                    catch (Exception)
                    {
                    }

                    List<KIniSection> childSections = sec.GetAllChildSections();
                    if (childSections.Count > 0)
                    {
                        writeSectionsToFile(sw, childSections, sectionName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes UTF-16, the encoding loadFile reads; append adds to an existing file instead of
        /// replacing it.
        /// </summary>
        public void writeToFile(string filePath, bool append)
        {
            try
            {
                StreamWriter sw = new StreamWriter(filePath, append, UnicodeEncoding.Unicode);

                writeSectionsToFile(sw, m_Sections, null);

                sw.Close();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes only ksec and its descendants with ksec as a root, so its header carries no
        /// parent path even if it sits deeper in the loaded tree.
        /// </summary>
        public void writeToFileCustom(string filePath, bool append, KIniSection ksec)
        {
            try
            {
                StreamWriter sw = new StreamWriter(filePath, append, UnicodeEncoding.Unicode);
                List<KIniSection> _KL = new List<KIniSection>();
                _KL.Add(ksec);

                writeSectionsToFile(sw, _KL, null);

                sw.Close();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Matches case-insensitively within one level: the given list, or the roots when
        /// _sectionsL is null. Sections with an empty name never match.
        /// </summary>
        public KIniSection getSection(string sectionName, List<KIniSection> _sectionsL)
        {
            List<KIniSection> sections;
            if (_sectionsL == null)
            {
                sections = m_Sections;
            }
            else
            {
                sections = _sectionsL;
            }

            foreach (KIniSection sec in sections)
            {
                string secName = sec.GetSectionName();
                if (!string.IsNullOrEmpty(secName))
                {
                    if (string.Compare(secName, sectionName, true) == 0)
                        return sec;
                }
            }

            return null;
        }

        public KIniSection getSection(string sectionName)
        {
            return getSection(sectionName, null);
        }

        /// <summary>
        /// Ignores empty lines and lines starting with ";" or "#". A bracketed line selects or
        /// creates a section and makes it current. Any other line containing "=" becomes a "string"
        /// entry of the current section, and lines without "=" are dropped.
        /// </summary>
        private void processLine(string line)
        {
            try
            {
                if (!string.IsNullOrEmpty(line) && !line.StartsWith(";") && !line.StartsWith("#"))
                {
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        List<KIniSection> _SL = null;

                        string curSelectionName = line.Substring(1, line.Length - 2);

                        if (curSelectionName.Contains("\\"))
                        {
                            // Section Containing other Sections path.
                            // e.g node1\node2\node3             

                            string[] SectionNames = curSelectionName.Split('\\');
                            // Walks the path one level at a time, reusing a matching section or
                            // creating one in that level's list, then moves _SL to its children.
                            // For [node1\node2], node1 is found or added among the roots and node2
                            // among node1's children, and node2 ends up current.
                            foreach (string name in SectionNames)
                            {
                                m_pCurSection = getSection(name, _SL);
                                if (m_pCurSection == null)
                                {
                                    m_pCurSection = new KIniSection();
                                    m_pCurSection.SetSectionName(name);
                                    if (_SL == null)
                                        m_Sections.Add(m_pCurSection);
                                    else
                                        _SL.Add(m_pCurSection);
                                }
                                _SL = m_pCurSection.GetAllChildSections();
                            }
                        }
                        else
                        {
                            // Section with no sub-sections.
                            m_pCurSection = getSection(curSelectionName, _SL);
                            // _SL is still null here, so a plain name is looked up and added only
                            // among the roots.
                            if (m_pCurSection == null)
                            {
                                m_pCurSection = new KIniSection();
                                m_pCurSection.SetSectionName(curSelectionName);

                                m_Sections.Add(m_pCurSection);
                            }
                        }

                    }
                    else
                    {
                        // Only the first "=" splits the line, so "url=a=b" gives key "url" and
                        // value "a=b".
                        int n = line.IndexOf("=");
                        if (n < 0)
                        {
                            return;
                        }

                        string _key = line.Substring(0, n).Trim();
                        string _val = line.Substring(n + 1, line.Length - n - 1).Trim();

                        // A key line before any section header has no current section; the
                        // exception is caught below and the line is ignored.
                        m_pCurSection.AddKeyValue(_key, _val);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds to whatever was already loaded. Any read error ends the load silently and keeps
        /// what was parsed so far.
        /// </summary>
        public void loadFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            try
            {
                StreamReader sr = new StreamReader(filePath, UnicodeEncoding.Unicode);

                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                    {
                        processLine(line.Trim());
                    }
                }
                sr.Close();
            }
            catch (Exception)
            {
            }
        }

        public List<KIniSection> GetAllSections()
        {
            return m_Sections;
        }
    }
}
