/*
 * Holds a tree of named sections, each with an ordered list of key, value and type entries, and
 * moves that tree between the Windows registry and two INI-style text formats. KRegParser keeps
 * the root list m_Sections. loadRegistryKey opens a key and recurses through populateSectionValues
 * and populateSectionChilds. loadFile and loadFileRegForm pass each line to processLine or
 * processLineRegForm, which share m_pCurSection as the section that later value lines go into.
 * writeToReg and the writeToFile methods walk the tree depth first, and nearly every step catches
 * and discards exceptions, so a failure drops one value, one section or a whole file without
 * telling the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.IO;

namespace ZalveVo
{
    /// <summary>
    /// One entry of a section: the name, the value held as text, and a lowercase type tag
    /// ("string", "dword", "qword", "multistring" or "binary") that writeValueToReg maps back to a
    /// RegistryValueKind.
    /// </summary>
    public class KEY_VALUE
    {
        public string strKey; // should be remain as public as being accessed as key.strValue
        public string strValue; // should be remain as public as being accessed as key.strValue
        public string strValueType; // should be remain as public as being accessed as key.strValue
    }

    /// <summary>
    /// A named node with an ordered list of entries and an ordered list of child sections; neither
    /// list is checked for duplicate names, so every lookup returns the first case-insensitive
    /// match.
    /// </summary>
    public class KIniSection
    {
        /// <summary>
        /// Kept in insertion order; AddKeyValue may put the same key in twice, while GetValue and
        /// SetValue only act on the first match.
        /// </summary>
        private List<KEY_VALUE> m_KeyValues;
        private List<KIniSection> m_ChildSection;
        private string m_strSectionName;

        public string GetSectionName()
        {
            return m_strSectionName;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a caller that adds or removes entries
        /// changes the section itself.
        /// </summary>
        public List<KEY_VALUE> GetAllKeyValues()
        {
            return m_KeyValues;
        }

        /// <summary>
        /// Stores kvList by reference, so later changes made through either the caller's list or
        /// this section show up in both.
        /// </summary>
        public void SetAllKeyValues(List<KEY_VALUE> kvList)
        {
            m_KeyValues = kvList;
        }

        /// <summary>
        /// Returns the live child list; processLineRegForm and processLine add new children
        /// straight into it.
        /// </summary>
        public List<KIniSection> GetAllChildSections()
        {
            return m_ChildSection;
        }

        /// <summary>
        /// The name stays null until SetSectionName is called; getSection skips sections with no
        /// name, so such a section can only be reached through the lists.
        /// </summary>
        public KIniSection ()
        {
            m_KeyValues = new List<KEY_VALUE>();
            m_ChildSection = new List<KIniSection>();
        }

        public void SetSectionName(string strSectionName)
        {
            m_strSectionName = strSectionName;
        }

        /// <summary>
        /// Always appends, even when the key already exists; a file that repeats a key keeps both
        /// entries, and GetValue returns the earlier one.
        /// </summary>
        public void AddKeyValue(string strKey, string strValue,string strValueType)
        {
            KEY_VALUE kVlaue = new KEY_VALUE();
            kVlaue.strKey = strKey;
            kVlaue.strValue = strValue;
            kVlaue.strValueType = strValueType;

            m_KeyValues.Add(kVlaue);
        }

        /// <summary>
        /// Entries added without a type are tagged "string", which writeValueToReg writes as a
        /// registry String.
        /// </summary>
        public void AddKeyValue(string strKey, string strValue)
        {
            AddKeyValue(strKey, strValue, "string");
        }

        public void AddChildSection(KIniSection childSection)
        {
            m_ChildSection.Add(childSection);
        }

        /// <summary>
        /// Scans in order and compares keys case-insensitively, skipping entries whose key is null
        /// or empty; with entries ("Port","80") and ("port","81"), GetValue("PORT") returns "80",
        /// and a key that is absent gives null.
        /// </summary>
        public string GetValue(string strKey)
        {
            List<KEY_VALUE> keyValueList = GetAllKeyValues();

            for (int i = 0; i < keyValueList.Count(); i++)
            {
                KEY_VALUE kVal = keyValueList.ElementAt(i);
                if ((!string.IsNullOrEmpty(kVal.strKey)) && (string.Compare(strKey, kVal.strKey,true) == 0))
                {
                    return kVal.strValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches only the direct children, not deeper levels, and returns the first
        /// case-insensitive name match or null.
        /// </summary>
        public KIniSection GetChildSection(string sectionName)
        {
            foreach (KIniSection location in m_ChildSection)
            {
                if (string.Compare(location.GetSectionName(), sectionName,true) == 0)
                {
                    return location;
                }
            }

            return null;
        }
      
        public void SetValue(string strKey,string strValue)
        {
            SetValue(strKey,strValue,"string");
        }

        /// <summary>
        /// Overwrites both value and type of the first case-insensitive match in place; if no entry
        /// matches, it appends a new entry, so the call works as an insert-or-update.
        /// </summary>
        public void SetValue(string strKey, string strValue, string strType)
        {

            List<KEY_VALUE> keyValueList = GetAllKeyValues();
            foreach (KEY_VALUE kVal in keyValueList)
            {
                if (string.Compare(strKey, kVal.strKey,true) == 0)
                {
                    kVal.strValue = strValue;
                    kVal.strValueType = strType;
                    return;
                }
            }

            AddKeyValue(strKey, strValue, strType);

        }

    }

    public class KRegParser
    {
       protected List<KIniSection> m_Sections;
        /// <summary>
        /// The section that value lines are added to; it is null until a section line is read or
        /// setSection is called, so a value line before any header throws inside processLine or
        /// processLineRegForm and that line is dropped by its catch.
        /// </summary>
        private KIniSection m_pCurSection;

        public KRegParser()
        {
            m_Sections = new List<KIniSection>();
            m_pCurSection = null;
        }


        /// <summary>
        /// Makes kSec the current section and also appends it to the roots, so value lines loaded
        /// afterwards go into it until a header moves the cursor; an existing root with the same
        /// name is not checked.
        /// </summary>
        public void setSection(KIniSection kSec)
        {
            m_pCurSection = kSec;
            m_Sections.Add(kSec);
        }

        /// <summary>
        /// Replaces the root list by reference and leaves m_pCurSection unchanged, so the cursor
        /// may point into the old tree.
        /// </summary>
        public void setAllSections(List<KIniSection> s)
        {
            m_Sections = s;
        }


        /// <summary>
        /// sectionNumber is an index into the roots, and an index out of range throws
        /// ArgumentOutOfRangeException; the entry is always appended, even when the key already
        /// exists.
        /// </summary>
        public void addSectionToSec(int sectionNumber, string keyName, string keyValue)
        {
            m_Sections[sectionNumber].AddKeyValue(keyName, keyValue, "string");
        }



        public void loadRegistryKey(RegistryKey rootKey, string keyPath, string keyName)
        {
           
            loadRegistryKey(rootKey, keyPath, keyName, null);

        }

        /// <summary>
        /// The section is attached to the roots or to parentSection before any value is read. If
        /// OpenSubKey returns null because the key is missing, populateSectionValues throws, and
        /// the catch leaves an empty section in the tree.
        /// </summary>
        public void loadRegistryKey(RegistryKey rootKey, string keyPath, string keyName,KIniSection parentSection)
        {
            try
            {
                
                // keyPath is relative to rootKey, and this OpenSubKey overload opens the key
                // read-only, which is all the reading steps need.
                RegistryKey rkey = rootKey.OpenSubKey(keyPath);
                KIniSection section = new KIniSection();
                section.SetSectionName(keyName);
                if (parentSection == null)
                {
                    m_Sections.Add(section);
                }
                else
                {
                    parentSection.AddChildSection(section);
                }

                // Values are read before subkeys, so within a section the entries come first and
                // the child sections follow.
                populateSectionValues(rkey, section);
                populateSectionChilds(rkey, section);
                
            }
            catch (Exception)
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
                    // Only the four kinds listed get their own tag; ExpandString and every other
                    // kind fall back to "string", so writing them back stores a plain String
                    // value.
                    RegistryValueKind kind = rKey.GetValueKind(valueName);
                    string valueType = "string";
                    switch (kind)
                    {
                        case RegistryValueKind.DWord: valueType = "dword"; break;
                        case RegistryValueKind.QWord: valueType = "qword"; break;
                        case RegistryValueKind.MultiString: valueType = "multistring"; break;
                        case RegistryValueKind.Binary: valueType = "binary"; break;
                        default: valueType = "string"; break;
                    } // switch

                    try
                    {
                        // A multi-string is kept as its strings joined by "\0" and binary data as
                        // hex bytes such as "01-FF"; writeValueToReg turns them back.
                        object data = rKey.GetValue(valueName);
                        // A DWord 255 becomes "255" through ToString. A value whose data comes
                        // back null throws at data.ToString(), and the catch below skips only that
                        // value.
                        string valueBeingRead = data is string[] ? string.Join("\0", (string[])data) : data is byte[] ? BitConverter.ToString((byte[])data) : data.ToString();
                        section.AddKeyValue(valueName, valueBeingRead, valueType);
                    }
                    catch (Exception)
                    {
                        continue; // eat all exception and continue on next 
                    }

                } // foreach


            } // if
        }

        /// <summary>
        /// Each subkey name serves as both the relative path and the section name, so the section
        /// tree follows the registry layout and the recursion goes as deep as the key tree does.
        /// </summary>
        private void populateSectionChilds(RegistryKey rKey, KIniSection section)
        {
            if (rKey.SubKeyCount > 0)
            {
                string[] keyPaths = rKey.GetSubKeyNames();

                foreach(string keyPath in keyPaths)
                {
                    loadRegistryKey(rKey, keyPath, keyPath, section);
                }
            }
        }

        /// <summary>
        /// Type tags are compared case-insensitively; a null or unknown tag leaves the kind as
        /// String. For example ("Size","16","dword") is passed to SetValue as the text "16" with
        /// DWord, and RegistryKey converts it to the number 16.
        /// </summary>
        private void writeValueToReg(RegistryKey rKey, List<KEY_VALUE> values)
        {
            RegistryValueKind kind;

            foreach (KEY_VALUE val in values)
            {
                try
                {
                    kind = RegistryValueKind.String;
                    if (string.Compare(val.strValueType, "dword", true) == 0)
                    {
                        kind = RegistryValueKind.DWord;
                    }
                    else if (string.Compare(val.strValueType, "qword", true) == 0)
                    {
                        kind = RegistryValueKind.QWord;
                    }
                    else if (string.Compare(val.strValueType, "multistring", true) == 0)
                    {
                        kind = RegistryValueKind.MultiString;
                    }
                    else if (string.Compare(val.strValueType, "binary", true) == 0)
                    {
                        kind = RegistryValueKind.Binary;
                    }
                    // A DWord or QWord given a non-numeric string throws, and the catch skips just
                    // that value.
                    object data = val.strValue;
                    // The Length check is needed because splitting an empty string yields one
                    // empty piece, and Convert.ToByte rejects it; "01-FF" becomes the bytes 0x01
                    // and 0xFF.
                    if (kind == RegistryValueKind.MultiString)
                        data = val.strValue.Split('\0');
                    else if (kind == RegistryValueKind.Binary)
                        data = val.strValue.Length == 0 ? new byte[0] : Array.ConvertAll(val.strValue.Split('-'), b => Convert.ToByte(b, 16));
                    // SetValue overwrites any existing value of the same name under this key.
                    rKey.SetValue(val.strKey, data, kind);
                }
                catch (Exception)
                {
   
                }
            }
          
        }

        /// <summary>
        /// Each section becomes a subkey, either opened or created, under rKey, and it is filled
        /// before its children. If CreateSubKey throws, subReg stays null, and the recursive call
        /// returns at the null check, so that section's whole subtree is skipped.
        /// </summary>
        private void writeSubkeyToReg(RegistryKey rKey, List<KIniSection> sections)
        {
            if (sections.Count > 0)
            {
                if (rKey == null)
                {
                    return;
                }

                RegistryKey subReg=null;
                List<KIniSection> childSubs;

                foreach(KIniSection section in sections)
                {
                    subReg = null;
                    try
                    {
                        subReg = rKey.CreateSubKey(section.GetSectionName());
                        writeValueToReg(subReg, section.GetAllKeyValues());
                    }
                    catch (Exception)
                    {

                    }

                    childSubs = section.GetAllChildSections();
                    if (childSubs.Count > 0)
                    {
                        writeSubkeyToReg(subReg, childSubs);
                    }
                    // Closed only after the children are written, because they use this key as
                    // their parent; a failed CreateSubKey leaves it null, so the null-conditional
                    // call is needed.
                    subReg?.Close();

                }

            }
        }

        /// <summary>
        /// Each root section becomes a direct subkey of rKey, which must be open for writing; rKey
        /// itself stays open for the caller to close.
        /// </summary>
        public void writeToReg(RegistryKey rKey)
        {
            writeSubkeyToReg(rKey, this.m_Sections);
            
        }

        /// <summary>
        /// Writes key=value as it stands, with no quoting or escaping, which is the form
        /// processLine reads back; a null or empty value gives "key=".
        /// </summary>
        private void writeValueToFile(StreamWriter sw, List<KEY_VALUE> values)
        {
            foreach (KEY_VALUE val in values)
            {
                try
                {
                    if (string.IsNullOrEmpty(val.strValue))
                    {
                        sw.WriteLine(val.strKey + "=");
                    }
                    else
                    {
                        sw.WriteLine(val.strKey + "=" + val.strValue);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Wraps both key and value in double quotes; an empty value becomes "key"="", which
        /// processLineRegForm strips back to an empty string.
        /// </summary>
        private void writeValueToFileRegForm(StreamWriter sw, List<KEY_VALUE> values)
        {
            foreach (KEY_VALUE val in values)
            {
                try
                {
                    if (string.IsNullOrEmpty(val.strValue))
                    {
                        sw.WriteLine("\"" + val.strKey + "\"=\"\"");
                    }
                    else
                    {
                        // Every backslash is doubled, as in a .reg file: C:\dir\file becomes
                        // C:\\dir\\file. loadFileRegForm halves them again.
                        sw.WriteLine("\"" + val.strKey + "\"=\""+ val.strValue.Replace(@"\",@"\\") + "\"");
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes a blank line and then a bracketed header before each section's entries. The
        /// header joins all ancestor names with backslashes, so root A with child B gives [A] and
        /// then [A\B], which processLine splits back into the same tree.
        /// </summary>
        private void writeSectionsToFile(StreamWriter sw, List<KIniSection> sections, string parentSectionName)
        {
            if (sections.Count > 0)
            {
                string sectionName;
             

                foreach (KIniSection section in sections)
                {
                    sectionName = "";
                    if (!string.IsNullOrEmpty(parentSectionName))
                    {
                        sectionName = parentSectionName + @"\";
                    }
                    sectionName += section.GetSectionName();

                    try
                    {
                        
                        sw.WriteLine("");
                        sw.WriteLine("[" + sectionName + "]");
                        writeValueToFile(sw, section.GetAllKeyValues());
                    }
                    catch (Exception)
                    {
                    }
                  
                    // Children are still written even if writing the parent's block threw.
                    List<KIniSection> childSubs = section.GetAllChildSections();
                    if (childSubs.Count > 0)
                    {
                        writeSectionsToFile(sw, childSubs, sectionName);
                    }


                }

            }
        }

        /// <summary>
        /// Same walk as writeSectionsToFile, but the entries are written in the quoted,
        /// backslash-doubled form.
        /// </summary>
        private void writeSectionsToFileRegForm(StreamWriter sw, List<KIniSection> sections, string parentSectionName)
        {
            if (sections.Count > 0)
            {
                string sectionName;


                foreach (KIniSection section in sections)
                {
                    sectionName = "";
                    if (!string.IsNullOrEmpty(parentSectionName))
                    {
                        sectionName = parentSectionName + @"\";
                    }
                    sectionName += section.GetSectionName();

                    try
                    {

                        sw.WriteLine("");
                        sw.WriteLine("["+sectionName+"]");
                        writeValueToFileRegForm(sw, section.GetAllKeyValues());
                    }
                    catch (Exception)
                    {
                    }

                    List<KIniSection> childSubs = section.GetAllChildSections();
                    if (childSubs.Count > 0)
                    {
                        writeSectionsToFileRegForm(sw, childSubs, sectionName);
                    }


                }

            }
        }

        /// <summary>
        /// Writes UTF-16 text through Encoding.Unicode, the encoding loadFileRegForm reads with.
        /// append adds to an existing file instead of replacing it. The folder must already exist,
        /// otherwise the constructor throws and nothing is written.
        /// </summary>
        public void writeToFileRegForm(string filePath, bool append)
        {
            try
            {
                StreamWriter sw = new StreamWriter(filePath, append,Encoding.Unicode);

                writeSectionsToFileRegForm(sw, this.m_Sections, null);

                sw.Close();
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Writes the whole tree in plain key=value form as UTF-16, matching loadFile.
        /// </summary>
        public void writeToFile(string filePath, bool append)
        {
            try
            {
                // The file may be the first in its folder, such as the connection files under the temp folder.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                StreamWriter sw = new StreamWriter(filePath, append, Encoding.Unicode);

                writeSectionsToFile(sw, this.m_Sections,null);
               
                sw.Close();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Writes only ksec and its descendants, with ksec as a top-level header wherever it sits
        /// in the tree; ksec is not added to m_Sections.
        /// </summary>
        public void writeToFileCustom(string filePath, bool append,KIniSection ksec)
        {
            try
            {
                // The file may be the first in its folder, such as the connection files under the temp folder.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                StreamWriter sw = new StreamWriter(filePath, append, Encoding.Unicode);

                List<KIniSection> sections = new List<KIniSection>();
                sections.Add(ksec);
                writeSectionsToFile(sw, sections, null);

                sw.Close();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Searches a single level only: the given list, or the roots when _sectionsL is null.
        /// Sections with no name are skipped, names compare case-insensitively, and the first match
        /// is returned.
        /// </summary>
        public KIniSection getSection(string sectionName,List<KIniSection> _sectionsL)
        {

            List<KIniSection> sect;
            if (_sectionsL == null)
            {
                sect = this.m_Sections;
            }
            else
            {
                sect = _sectionsL;
            }
            string curSectName;

            foreach (KIniSection section in sect)
            {
                curSectName = section.GetSectionName();
                if((!string.IsNullOrEmpty(curSectName))&&(string.Compare(curSectName,sectionName,true) == 0))
                {
                    return section;
                }
            }

            return null;
        }

        public KIniSection getSection(string sectionName)
        {
            return getSection(sectionName, null);
            
        }


        
        
        /// <summary>
        /// Receives a line its caller has already trimmed; lines starting with ";" or "#" are
        /// ignored. A header such as [A\B\C] finds or creates root A, then B among A's children,
        /// then C among B's, and leaves C as the cursor; a repeated header reuses the existing
        /// sections, so their entries merge.
        /// </summary>
        private void processLineRegForm(string line)
        {
            try
            {
                if (!string.IsNullOrEmpty(line))
                {
                    if (!line.StartsWith(";") && !line.StartsWith("#")) // if not comment lines
                    {
                        if ((line.StartsWith("[")) && (line.EndsWith("]"))) // if its section line
                        {

                            // read the section
                            List<KIniSection> _sectionsList = null;
                            // Drops the surrounding brackets; "[]" gives an empty name, which is
                            // looked up and created like any other.
                            string sectionLine = line.Substring(1, line.Length - 2);
                            if (sectionLine.Contains('\\'))
                            {
                                // split the string and create the child hierarchy
                                string[] nSectionsList = sectionLine.Split(new char[] { '\\' });

                                foreach(string nSections in nSectionsList)
                                {
                                    // first check if the section already has 
                                    m_pCurSection = getSection(nSections,_sectionsList);

                                    if (m_pCurSection == null)
                                    {
                                        m_pCurSection = new KIniSection();
                                        m_pCurSection.SetSectionName(nSections);
                                        if (_sectionsList == null)
                                        {
                                            // this is the root section
                                            m_Sections.Add(m_pCurSection);
                                        }
                                        else
                                        {
                                            // add to the child
                                            _sectionsList.Add(m_pCurSection);
                                        }
                                    }
                                    // Moves one level down, so the next part is looked up among
                                    // the children of this one.
                                    _sectionsList = m_pCurSection.GetAllChildSections();
                                    
                                }


                            }
                            else
                            {
                                // it is a real section
                                m_pCurSection = getSection(sectionLine);

                                if (m_pCurSection == null)
                                {
                                    // create a new section
                                    m_pCurSection = new KIniSection();
                                    m_pCurSection.SetSectionName(sectionLine);
                                    m_Sections.Add(m_pCurSection);
                                }                              

                            }

                        } // if its section line
                        else
                        { // its value line. hence get the key vaues
                            // The split happens at the first "=", so the value may itself contain
                            // "=": "a=b=c" gives key "a" and value "b=c".
                            int idxEqualTo = line.IndexOf("=");
                            
                            if(idxEqualTo < 0) // if = sign is not seen
                            {
                                return;
                            }

                            string keyString = line.Substring(0,idxEqualTo).Trim();
                            string valueString = line.Substring(idxEqualTo+1,(line.Length-idxEqualTo-1)).Trim();

                           

                            // An empty key, as in "=x", throws here when the first character is
                            // read, and the catch drops the line; the same happens below for an
                            // empty value.
                            if(keyString[0] == '\"')
                            {
                                // The quotes are removed only when both ends are quoted:
                                // "\"Path\"" becomes Path, while "\"Path" stays as it is.
                                if (keyString[keyString.Length - 1] == '\"')
                                {
                                    // trim the first and last '"'
                                    keyString = keyString.Remove(0, 1);
                                    keyString = keyString.Remove(keyString.Length - 1, 1);

                                }
                            }
                             if(valueString[0] == '\"')
                            {
                                if (valueString[valueString.Length - 1] == '\"')
                                {
                                    // trim the first and last '"'
                                    valueString = valueString.Remove(0, 1);
                                    valueString = valueString.Remove(valueString.Length - 1, 1);

                                }
                            }

                            // Undoes the doubling of backslashes that writeSectionsToFileRegForm does.
                            valueString = valueString.Replace(@"\\", @"\");

                            // Every entry is tagged "string" because this form carries no type, so
                            // a tree loaded this way writes only String values to the registry.
                            m_pCurSection.AddKeyValue(keyString, valueString);

                        } // else its value line. hence get the key vaues
                                                
                    } // if not comment lines
                }

            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Same header and cursor handling as processLineRegForm, but values stay exactly as
        /// trimmed, with no quote removal or backslash change, which matches what writeValueToFile
        /// writes.
        /// </summary>
        private void processLine(string line)
        {
            try
            {
                if (!string.IsNullOrEmpty(line))
                {
                    if (!line.StartsWith(";") && !line.StartsWith("#")) // if not comment lines
                    {
                        if ((line.StartsWith("[")) && (line.EndsWith("]"))) // if its section line
                        {

                            // read the section
                            List<KIniSection> _sectionsList = null;
                            string sectionLine = line.Substring(1, line.Length - 2);
                            if (sectionLine.Contains('\\'))
                            {
                                // split the string and create the child hierarchy
                                string[] nSectionsList = sectionLine.Split(new char[] { '\\' });

                                foreach(string nSections in nSectionsList)
                                {
                                    // first check if the section already has 
                                    m_pCurSection = getSection(nSections,_sectionsList);

                                    if (m_pCurSection == null)
                                    {
                                        m_pCurSection = new KIniSection();
                                        m_pCurSection.SetSectionName(nSections);
                                        if (_sectionsList == null)
                                        {
                                            // this is the root section
                                            m_Sections.Add(m_pCurSection);
                                        }
                                        else
                                        {
                                            // add to the child
                                            _sectionsList.Add(m_pCurSection);
                                        }
                                    }
                                    _sectionsList = m_pCurSection.GetAllChildSections();
                                    
                                }


                            }
                            else
                            {
                                // it is a real section
                                m_pCurSection = getSection(sectionLine);

                                if (m_pCurSection == null)
                                {
                                    // create a new section
                                    m_pCurSection = new KIniSection();
                                    m_pCurSection.SetSectionName(sectionLine);
                                    m_Sections.Add(m_pCurSection);
                                }                              

                            }

                        } // if its section line
                        else
                        { // its value line. hence get the key vaues
                            // Split at the first "=", as in processLineRegForm. A line such as
                            // "=x" gives an empty key, which is stored but skipped by GetValue.
                            int idxEqualTo = line.IndexOf("=");
                            
                            if(idxEqualTo < 0) // if = sign is not seen
                            {
                                return;
                            }

                            string keyString = line.Substring(0,idxEqualTo).Trim();
                            string valueString = line.Substring(idxEqualTo+1,(line.Length-idxEqualTo-1)).Trim();
                            m_pCurSection.AddKeyValue(keyString, valueString);

                        } // else its value line. hence get the key vaues
                                                
                    } // if not comment lines
                }

            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Reads the file as UTF-16 and adds to the tree already held, without clearing it; loading
        /// the same file twice reuses the sections but duplicates every entry, because AddKeyValue
        /// appends.
        /// </summary>
        public void loadFileRegForm(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            try
            {
                // A missing or unreadable file throws here, and the catch leaves the tree
                // unchanged.
                StreamReader reader = new StreamReader(filePath,Encoding.Unicode);
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                    {
                        processLineRegForm(line.Trim());
                    }
                }

                reader.Close();

            }
            catch (Exception)
            {

            }
        }





        /// <summary>
        /// Same reading loop as loadFileRegForm, but each line goes through the plain processLine.
        /// </summary>
        public void loadFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            try
            {
                StreamReader reader = new StreamReader(filePath,Encoding.Unicode);
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                    {
                        processLine(line.Trim());
                    }
                }

                reader.Close();

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns the live root list, so changes made by a caller affect what the write methods
        /// output.
        /// </summary>
        public List<KIniSection> GetAllSections()
        {
            return m_Sections;
        }

    }
}
