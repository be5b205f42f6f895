/*
 * Builds an in-memory tree of KIniSection objects from a registry key or from a UTF-16 text file
 * of bracketed section headers and key=value lines, and writes that tree out to a registry key or
 * to such a file. Top-level sections are kept in m_Sections; nested ones are children, and a file
 * names them by backslash-joined paths such as [A\B]. Registry value kinds travel as type strings
 * so writeToReg can restore them, but a file keeps only keys and values. Most steps swallow
 * exceptions, so a key, value or line that fails is skipped silently.
 */
using System.IO;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Windows;
using CynoTecVMware;
using System;

namespace CynoTecVMware
{
    public class KRegParser
    {

        /// <summary>
        /// Top-level sections in the order they were added; getSection searches this list when it
        /// is given no list.
        /// </summary>
        protected List<KIniSection> m_Sections;
        /// <summary>
        /// The section that key=value lines from loadFile go into, set by each header line; before
        /// the first header it is null, so a key line throws inside processLine and is dropped.
        /// </summary>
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
        /// Opens keyPath under rootKey read-only, creates a section named keyName rather than the
        /// full path, and fills it with values and then, depth-first, with child sections.
        /// </summary>
        public void loadRegistryKey(RegistryKey rootKey, string keyPath, string keyName, KIniSection parentSection)
        {
            try
            {
                RegistryKey rKey = rootKey.OpenSubKey(keyPath);

                KIniSection section = new KIniSection();
                section.SetSectionName(keyName);

                // The section is attached before the key is read, so a path that fails to open
                // still leaves an empty section in the tree once the null key throws below.
                if (parentSection == null)
                {
                    m_Sections.Add(section);
                }
                else
                {
                    parentSection.AddChildSection(section);
                }
                populateSectionValues(rKey, section);
                populateSectionChilds(rKey, section);
            }
            catch (System.Exception)
            {
            }
        }


        private void populateSectionValues(RegistryKey rKey, KIniSection section)
        {
            if (rKey.ValueCount > 0)
            {
                string[] valueNames = rKey.GetValueNames();
                foreach (string valueName in valueNames)
                {
                    RegistryValueKind regValueType = rKey.GetValueKind(valueName);
                    // Kinds other than the four listed, such as expandable strings, are recorded
                    // as "string" and written back as plain strings.
                    string strValueType = "string";
                    switch (regValueType)
                    {
                        case RegistryValueKind.DWord:
                            strValueType = "dword";
                            break;
                        case RegistryValueKind.QWord:
                            strValueType = "qword";
                            break;
                        case RegistryValueKind.MultiString:
                            strValueType = "multistring";
                            break;
                        case RegistryValueKind.Binary:
                            strValueType = "binary";
                            break;
                        default:
                            strValueType = "string";
                            break;
                    }
                    try
                    {
                        // A multistring value is stored as its strings joined by "\0" and a binary
                        // value as hex bytes such as "01-FF"; writeValueToReg turns them back. A
                        // null value throws here and is skipped.
                        object data = rKey.GetValue(valueName);
                        // DWord and QWord data fall through to ToString and become decimal text,
                        // for example 255 gives "255".
                        string val = data is string[] ? string.Join("\0", (string[])data) : data is byte[] ? System.BitConverter.ToString((byte[])data) : data.ToString();
                        section.AddKeyValue(valueName, val, strValueType);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Each subkey name serves both as the path relative to rKey and as the child's section
        /// name, so the tree mirrors the registry layout one level at a time.
        /// </summary>
        private void populateSectionChilds(RegistryKey rKey, KIniSection section)
        {
            if (rKey.SubKeyCount > 0)
            {
                string[] subKeys = rKey.GetSubKeyNames();
                foreach (string subKey in subKeys)
                {
                    loadRegistryKey(rKey, subKey, subKey, section);
                }
            }
        }

        /// <summary>
        /// The type string is matched without regard to case; a null or unknown type writes a plain
        /// string.
        /// </summary>
        private void writeValueToReg(RegistryKey rKey, List<KEY_VALUE> values)
        {
            foreach (KEY_VALUE kPair in values)
            {
                try
                {
                    RegistryValueKind regValueType = RegistryValueKind.String;
                    if (string.Compare(kPair.strValueType, "dword", true) == 0)
                    { regValueType = RegistryValueKind.DWord; }
                    else if (string.Compare(kPair.strValueType, "qword", true) == 0)
                    { regValueType = RegistryValueKind.QWord; }
                    else if (string.Compare(kPair.strValueType, "multistring", true) == 0)
                    { regValueType = RegistryValueKind.MultiString; }
                    else if (string.Compare(kPair.strValueType, "binary", true) == 0)
                    { regValueType = RegistryValueKind.Binary; }

                    object data = kPair.strValue;
                    if (regValueType == RegistryValueKind.MultiString)
                        data = kPair.strValue.Split('\0');
                    else if (regValueType == RegistryValueKind.Binary)
                        data = kPair.strValue.Length == 0 ? new byte[0] : System.Array.ConvertAll(kPair.strValue.Split('-'), b => System.Convert.ToByte(b, 16));
                    rKey.SetValue(kPair.strKey, data, regValueType);

                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// CreateSubKey opens an existing key or creates it writable, so values already in the
        /// registry but absent from the tree stay in place.
        /// </summary>
        private void writeSubkeyToReg(RegistryKey rKey, List<KIniSection> sections)
        {

            if (sections.Count > 0)
            {
                // A null key means CreateSubKey failed one level up; returning here drops that
                // whole branch instead of throwing.
                if (rKey == null)
                {
                    return;
                }
                foreach (KIniSection section in sections)
                {
                    RegistryKey sKey = null;
                    try
                    {
                        sKey = rKey.CreateSubKey(section.GetSectionName());
                        writeValueToReg(sKey, section.GetAllKeyValues());
                    }
                    catch (System.Exception) { }
                    List<KIniSection> childSections = section.GetAllChildSections();
                    if (childSections.Count > 0)
                    {
                        writeSubkeyToReg(sKey, childSections);
                    }
                }
            }
        }

        /// <summary>
        /// Writes each top-level section as a subkey of rKey, which must be open for writing.
        /// </summary>
        public void writeToReg(RegistryKey rKey) {
            this.writeSubkeyToReg(rKey, m_Sections);
        }

        /// <summary>
        /// Only key and value are written; reloading the file gives every entry the type "string".
        /// </summary>
        private void writeValueToFile(StreamWriter sw, List<KEY_VALUE> values)
        {
            foreach (KEY_VALUE kPair in values)
            {
                try
                {
                    if (string.IsNullOrEmpty(kPair.strValue))
                    {
                        sw.WriteLine(kPair.strKey + "=");
                    }
                    else
                    {
                        sw.WriteLine(kPair.strKey + "=" + kPair.strValue);
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Each section gets a blank line, then its full path as a header, then its values, and
        /// only after that its children, so parents always precede their subsections in the file.
        /// </summary>
        private void writeSectionsToFile(StreamWriter sw, List<KIniSection> sections, string parentSectionName)
        {
            if (sections.Count > 0)
            {
                foreach (KIniSection section in sections)
                {
                    string fullSecName = "";
                    if (!string.IsNullOrEmpty(parentSectionName))
                    {
                        // A child B under a parent written as A\C gets the header [A\C\B], which
                        // processLine splits back into the same nesting.
                        fullSecName = parentSectionName + @"\";
                    }
                    fullSecName = fullSecName + section.GetSectionName();
                    try
                    {
                        sw.WriteLine("");
                        sw.WriteLine("[" + fullSecName + "]");
                        writeValueToFile(sw, section.GetAllKeyValues());
                    }
                    catch (System.Exception)
                    {
                    }

                    List<KIniSection> childSections = section.GetAllChildSections();
                    if (childSections.Count > 0)
                    {
                        writeSectionsToFile(sw, childSections, fullSecName);
                    }
                }
            }
        }
        /// <summary>
        /// Writes in UTF-16, the same encoding loadFile reads; with append true the sections are
        /// added after the existing text.
        /// </summary>
        public void writeToFile(string filePath, bool append)
        {
            try
            {
                System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, append, System.Text.Encoding.Unicode);
                writeSectionsToFile(sw, m_Sections, null);
                sw.Close();
            }
            catch (System.Exception)
            {
            }
        }


        /// <summary>
        /// Writes only ksec and its descendants, with ksec's own name as the root of every header,
        /// independent of m_Sections.
        /// </summary>
        public void writeToFileCustom(string filePath, bool append, KIniSection ksec)
        {
            try
            {
                System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, append, System.Text.Encoding.Unicode);
                List<KIniSection> l = new List<KIniSection>();
                l.Add(ksec);
                writeSectionsToFile(sw, l, null);
                sw.Close();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Looks at one level only, compares without regard to case, skips sections with an empty
        /// name and returns the first match or null; a null list means the top level.
        /// </summary>
        public KIniSection getSection(string sectionName, List<KIniSection> _sectionsL)
        {
            List<KIniSection> targetList;
            if (_sectionsL == null)
            {
                targetList = m_Sections;
            }
            else
            {
                targetList = _sectionsL;
            }

            foreach (KIniSection section in targetList)
            {
                string strSecName = section.GetSectionName();
                if (!string.IsNullOrEmpty(strSecName))
                {
                    if (string.Compare(strSecName, sectionName, true) == 0)
                    {
                        return section;
                    }
                }
            }

            return null;
        }

        public KIniSection getSection(string sectionName)
        {
            return getSection(sectionName, null);
        }

        /// <summary>
        /// Receives trimmed, non-empty lines; lines starting with ";" or "#" are comments and are
        /// ignored.
        /// </summary>
        private void processLine(string line)
        {
            try
            {
                if ((!string.IsNullOrEmpty(line)) && (!line.StartsWith(";")) && (!line.StartsWith("#")))
                {
                    if ((line.StartsWith("[")) && (line.EndsWith("]")))
                    {
                        // A null list stands for m_Sections, so the first name of a path is looked
                        // up and added at the top level.
                        List<KIniSection> curSectionList = null;
                        string sectionNames = line.Substring(1, line.Length - 2);
                        if (sectionNames.Contains(@"\"))
                        {
                            string[] tmpSectionNames = sectionNames.Split(new char[] { '\\' });
                            foreach (string curSectionName in tmpSectionNames)
                            {
                                // For "[A\B]", A is found or created at the top level, then B
                                // among A's children, leaving m_pCurSection on B; repeating a
                                // header reopens the same section, so its keys merge.
                                m_pCurSection = getSection(curSectionName, curSectionList);
                                if (m_pCurSection == null)
                                {
                                    m_pCurSection = new KIniSection();
                                    m_pCurSection.SetSectionName(curSectionName);
                                    if (curSectionList == null)
                                    {
                                        m_Sections.Add(m_pCurSection);
                                    }
                                    else
                                    {
                                        curSectionList.Add(m_pCurSection);
                                    }
                                }
                                curSectionList = m_pCurSection.GetAllChildSections();
                            }
                        }
                        else
                        {
                            // curSectionList is still null here, so a name without a backslash is
                            // matched only against top-level sections.
                            m_pCurSection = getSection(sectionNames, curSectionList);
                            if (m_pCurSection == null)
                            {
                                m_pCurSection = new KIniSection();
                                m_pCurSection.SetSectionName(sectionNames);
                                m_Sections.Add(m_pCurSection);
                            }
                        }
                    }
                    else
                    {
                        // The split is at the first "=", so "Path = C:\x=1" gives key "Path" and
                        // value "C:\x=1"; lines without "=" are ignored.
                        int equalIndex = line.IndexOf("=");
                        if (equalIndex < 0)
                        {
                            return;
                        }
                        string strKey = line.Substring(0, equalIndex).Trim();
                        string strValue = line.Substring(equalIndex + 1, line.Length - equalIndex - 1).Trim();

                        // AddKeyValue rather than SetValue is used, so a key repeated within a
                        // section is kept twice.
                        m_pCurSection.AddKeyValue(strKey, strValue);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// A null or empty path does nothing. Sections already loaded are not cleared, so loading a
        /// second file merges into the same tree.
        /// </summary>
        public void loadFile(String filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(filePath, System.Text.Encoding.Unicode);
                while (false == sr.EndOfStream)
                {
                    string strLine = sr.ReadLine();
                    if (!string.IsNullOrEmpty(strLine))
                    {
                        processLine(strLine.Trim());
                    }
                }
                sr.Close();
            }
            catch (System.Exception) {
            }
        }

        /// <summary>
        /// Returns the live list, so changes by the caller alter what writeToReg and writeToFile
        /// output.
        /// </summary>
        public List<KIniSection> GetAllSections()
        {
            return this.m_Sections;
        }
    }
}
