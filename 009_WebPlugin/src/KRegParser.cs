/*
 * Converts between a tree of KIniSection objects and two stores: a registry key tree, and a UTF-16
 * text file in INI form where nested sections are written as backslash-joined headers like [A\B].
 * loadRegistryKey and loadFile build the tree in m_Sections; writeToReg, writeToFile and
 * writeToFileCustom walk it recursively to write it out. Reading a file is stateful: processLine
 * keeps the section last named by a header in m_pCurSection and adds each following key-value line
 * to it, so lines must be fed in file order. Most failures are caught, and the affected value,
 * line or section is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace WebPlugin
{
    public class KRegParser
    {
        /// <summary>
        /// Root sections only; children hang off each section rather than living here.
        /// </summary>
        protected List<KIniSection> m_Sections;

        /// <summary>
        /// Section that key-value lines go into while a file is read; null until the first header
        /// is seen, or set from outside via setSection.
        /// </summary>
        KIniSection m_pCurSection;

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
            this.loadRegistryKey(rootKey, keyPath, keyName, null);
        }

        /// <summary>
        /// Creates the section for the key at keyPath under rootKey and attaches it to
        /// parentSection, or adds it as a root when that is null. It then fills in the values and
        /// recurses into subkeys. The section is attached before any reading, so if the key cannot
        /// be opened or read, the exception is swallowed and an empty or partial section stays in
        /// the tree.
        /// </summary>
        public void loadRegistryKey(RegistryKey rootKey, String keyPath, String keyName,
                KIniSection parentSection)
        {
            try
            {
                RegistryKey key = rootKey.OpenSubKey(keyPath);

                KIniSection section = new KIniSection();
                section.SetSectionName(keyName);
                if (parentSection == null) //this is a root section
                {
                    m_Sections.Add(section);
                }
                else
                {
                    parentSection.AddChildSection(section);
                }

                this.populateSectionValues(key, section);

                this.populateSectionChilds(key, section);
            }
            catch (Exception ex)
            {
            }
        }

        private void populateSectionValues(RegistryKey rKey, KIniSection section)
        {
            if (rKey.ValueCount > 0)
            {
                string[] valueNames = rKey.GetValueNames();

                // Every value is stored as text: a multistring as its strings joined by "\0" and a
                // binary value as hex bytes such as "01-FF", which writeValueToReg turns back.
                foreach (String valueName in valueNames)
                {
                    RegistryValueKind valKind = rKey.GetValueKind(valueName);
                    string typeOfValue = "string";
                    switch (valKind)
                    {
                        case RegistryValueKind.DWord:
                            typeOfValue = "dword"; break;
                        case RegistryValueKind.QWord:
                            typeOfValue = "qword"; break;
                        case RegistryValueKind.MultiString:
                            typeOfValue = "multistring"; break;
                        case RegistryValueKind.Binary:
                            typeOfValue = "binary"; break;
                        default:
                            typeOfValue = "string"; break;
                    }

                    try
                    {
                        Object data = rKey.GetValue(valueName);
                        // Other kinds fall to data.ToString(), so a DWORD of 10 is stored as "10".
                        String value = data is String[] ? String.Join("\0", (String[])data) : data is byte[] ? BitConverter.ToString((byte[])data) : data.ToString();
                        section.AddKeyValue(valueName, value, typeOfValue);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        private void populateSectionChilds(RegistryKey rKey, KIniSection section)
        {
            if (rKey.SubKeyCount > 0)
            {
                String[] subKeyNames = rKey.GetSubKeyNames();
                foreach (String childKeyName in subKeyNames)
                {
                    // The child name serves both as the path relative to rKey and as the section
                    // name, so the section tree mirrors the registry tree one level per call.
                    this.loadRegistryKey(rKey, childKeyName, childKeyName, section);
                }
            }
        }

        /// <summary>
        /// Maps each entry's type name, case-insensitively, to a value kind; any unknown name
        /// becomes String. It then turns the text back into the data that kind needs before
        /// writing. An entry that fails is skipped, and the rest are still written.
        /// </summary>
        private void writeValueToReg(RegistryKey rKey, List<KEY_VALUE> values)
        {
            RegistryValueKind vType;

            foreach (KEY_VALUE kv in values)
            {
                try
                {
                    vType = RegistryValueKind.String;
                    if (String.Compare(kv.strValueType, "dword", true) == 0)
                    {
                        vType = RegistryValueKind.DWord;
                    }
                    else if (String.Compare(kv.strValueType, "qword", true) == 0)
                    {
                        vType = RegistryValueKind.QWord;
                    }
                    else if (String.Compare(kv.strValueType, "multistring", true) == 0)
                    {
                        vType = RegistryValueKind.MultiString;
                    }
                    else if (String.Compare(kv.strValueType, "binary", true) == 0)
                    {
                        vType = RegistryValueKind.Binary;
                    }

                    Object data = kv.strValue;
                    // Reverses populateSectionValues: a multistring is split on "\0", and binary
                    // text such as "01-FF" is split on '-' with each part read as hex, giving
                    // bytes 0x01 and 0xFF. Empty text becomes an empty array directly, because
                    // splitting it would give one empty part that fails to parse.
                    if (vType == RegistryValueKind.MultiString)
                        data = kv.strValue.Split('\0');
                    else if (vType == RegistryValueKind.Binary)
                        data = kv.strValue.Length == 0 ? new byte[0] : Array.ConvertAll(kv.strValue.Split('-'), b => Convert.ToByte(b, 16));
                    rKey.SetValue(kv.strKey, data, vType);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Creates or opens one subkey per section under rKey, writes its values, then recurses
        /// into its children. If creating a subkey fails, subKey stays null and the recursive call
        /// returns at the null check. That section's whole subtree is then skipped, while its
        /// siblings are still written.
        /// </summary>
        private void writeSubkeyToReg(RegistryKey rKey, List<KIniSection> sections)
        {
            if (sections.Count > 0)
            {
                if (rKey == null) return;

                RegistryKey subKey;
                List<KIniSection> childSection;

                foreach (KIniSection sec in sections)
                {
                    subKey = null;
                    try
                    {
                        subKey = rKey.CreateSubKey(sec.GetSectionName());
                        this.writeValueToReg(subKey, sec.GetAllKeyValues());
                    }
                    catch (Exception ex)
                    {
                    }

                    // write subkeys
                    childSection = sec.GetAllChildSections();
                    if (childSection.Count > 0)
                    {
                        this.writeSubkeyToReg(subKey, childSection);
                    }
                }
            }
        }

        /// <summary>
        /// Each root section becomes a subkey directly under rKey.
        /// </summary>
        public void writeToReg(RegistryKey rKey)
        {
            this.writeSubkeyToReg(rKey, m_Sections);
        }

        /// <summary>
        /// Writes one key=value line per entry in list order, or "key=" when the value is null or
        /// empty. Type names are not written, so a file read back yields only string entries.
        /// </summary>
        private void writeValueToFile(StreamWriter sw, List<KEY_VALUE> values)
        {
            foreach (KEY_VALUE kv in values)
            {
                try
                {
                    if (String.IsNullOrEmpty(kv.strValue))
                    {
                        sw.WriteLine(kv.strKey + "=");
                    }
                    else
                    {
                        sw.WriteLine(kv.strKey + "=" + kv.strValue);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Each header carries the full path from the root. A section B under A is written as a
        /// blank line and then [A\B], followed by its values and then its children with "A\B" as
        /// their parent path. processLine splits such a header back on backslashes.
        /// </summary>
        private void writeSectionsToFile(StreamWriter sw, List<KIniSection> sections,
                                                            String parentSectionName)
        {
            if (sections.Count > 0)
            {
                String fullSectionName;
                List<KIniSection> childSubsections;
                foreach (KIniSection sec in sections)
                {
                    fullSectionName = "";
                    if (!String.IsNullOrEmpty(parentSectionName))
                    {
                        fullSectionName = parentSectionName + "\\";
                    }
                    fullSectionName = fullSectionName + sec.GetSectionName();
                    try
                    {
                        sw.WriteLine("");
                        sw.WriteLine("[" + fullSectionName + "]");
                        this.writeValueToFile(sw, sec.GetAllKeyValues());
                    }
                    catch (Exception ex)
                    {
                    }

                    // write subkeys
                    childSubsections = sec.GetAllChildSections();
                    if (childSubsections.Count > 0)
                    {
                        this.writeSectionsToFile(sw, childSubsections, fullSectionName);
                    }
                }
            }
        }

        /// <summary>
        /// Encoding.Unicode matches the encoding loadFile reads with. Errors are rethrown to the
        /// caller.
        /// </summary>
        public void writeToFile(String filePath, Boolean append) //append true to append at the end, false to overwrite existing
        {
            try
            {
                StreamWriter sw = new StreamWriter(filePath, append, Encoding.Unicode);
                this.writeSectionsToFile(sw, m_Sections, null);
                sw.Close();
            }
            catch (Exception)
            {
                // The caller reports a file that could not be written.
                throw;
            }
        }
        /// <summary>
        /// Wraps the one section in a list so it is written as a root with no parent path;
        /// m_Sections is not written.
        /// </summary>
        public void writeToFileCustom(String filePath, Boolean append, KIniSection ksec) //append true to append at the end, false to overwrite existing
        {
            try
            {
                StreamWriter sw = new StreamWriter(filePath, append, Encoding.Unicode);
                List<KIniSection> lksec = new List<KIniSection>();
                lksec.Add(ksec);
                this.writeSectionsToFile(sw, lksec, null);
                sw.Close();
            }
            catch (Exception)
            {
                // The caller reports a file that could not be written.
                throw;
            }
        }

        /// <summary>
        /// Searches the given list, or m_Sections when the list is null, by case-insensitive name
        /// and returns the first match. Sections with a null or empty name never match.
        /// </summary>
        public KIniSection getSection(String sectionName, List<KIniSection> _sectionsL)
        {
            List<KIniSection> lsec;

            if (_sectionsL == null)
            {
                lsec = m_Sections;
            }
            else
            {
                lsec = _sectionsL;
            }

            String sName;
            foreach (KIniSection section in lsec)
            {
                sName = section.GetSectionName();
                if ((!String.IsNullOrEmpty(sName)) && (String.Compare(sName, sectionName, true) == 0))
                {
                    return section;
                }
            }

            return null;
        }

        public KIniSection getSection(String sectionName)
        {
            return this.getSection(sectionName, null);
        }

        private void processLine(String line)
        {
            try
            {
                // Blank lines and lines starting with ';' or '#' are ignored; loadFile has already
                // trimmed the line.
                if ((!String.IsNullOrEmpty(line)) && (!line.StartsWith(";")) && (!line.StartsWith("#"))) //must no be null and not comment
                {
                    if ((line.StartsWith("[")) && (line.EndsWith("]"))) //new section starts
                    {
                        List<KIniSection> parentSections = null;
                        // Strips the brackets, so "[A\B]" gives "A\B".
                        String subSecName = line.Substring(1, line.Length - 2);
                        if (subSecName.Contains("\\"))
                        { //this section has its subsection
                            String[] secNames = subSecName.Split(new char[] { '\\' });

                            // Walks the path one level at a time: it reuses an existing section at
                            // each level or creates one, then descends into that section's
                            // children. For [A\B] with no A yet, A is created as a root, then B is
                            // created among A's children. m_pCurSection ends at B, which receives
                            // the following key-value lines.
                            foreach (String secName in secNames)
                            {
                                m_pCurSection = this.getSection(secName, parentSections);
                                if (m_pCurSection == null)
                                { // found new section
                                    m_pCurSection = new KIniSection();
                                    m_pCurSection.SetSectionName(secName);
                                    if (parentSections == null)
                                    {
                                        m_Sections.Add(m_pCurSection);
                                    }
                                    else
                                    {
                                        parentSections.Add(m_pCurSection);
                                    }
                                }
                                parentSections = m_pCurSection.GetAllChildSections();
                            }
                        }
                        else
                        { //this section is a root section
                            // parentSections is still null here, so the search covers the roots.
                            m_pCurSection = this.getSection(subSecName, parentSections);
                            if (m_pCurSection == null)
                            { // found new section
                                m_pCurSection = new KIniSection();
                                m_pCurSection.SetSectionName(subSecName);
                                m_Sections.Add(m_pCurSection);
                            }
                        }
                    }
                    else //this is key-value line
                    {
                        // Lines without '=' are dropped. Only the first '=' splits, so "Url=a=b"
                        // gives key "Url" and value "a=b", both trimmed, and every value is stored
                        // with type string. A key-value line before any header meets a null
                        // m_pCurSection; the exception is caught and the line is lost.
                        int idxOfEqual = line.IndexOf("=");

                        if (idxOfEqual < 0)
                        {
                            return;
                        }

                        String key = line.Substring(0, idxOfEqual).Trim();
                        String value = line.Substring(idxOfEqual + 1, line.Length - idxOfEqual - 1).Trim(); ;

                        m_pCurSection.AddKeyValue(key, value);

                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds to whatever sections are already present rather than replacing them, so a header
        /// seen again merges into its existing section and repeated keys are appended. Read errors
        /// are swallowed.
        /// </summary>
        public void loadFile(String filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                return;
            }

            try
            {
                StreamReader sr = new StreamReader(filePath, Encoding.Unicode);
                while (sr.EndOfStream == false)
                {
                    String line = sr.ReadLine();
                    if (!String.IsNullOrEmpty(line))
                    {
                        this.processLine(line.Trim());
                    }

                }
                sr.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the live root list, not a copy.
        /// </summary>
        public List<KIniSection> GetAllSections()
        {
            return m_Sections;
        }
    }
}
