/*
 * Holds a tree of named sections, each with an ordered list of key-value entries tagged with a
 * type name and a list of child sections of the same kind. AddKeyValue appends entries. GetValue
 * and SetValue look entries up by key with a case-insensitive match, and the first match wins;
 * GetChildSection finds a child by name in the same way. The getters hand out the live lists, so a
 * caller that changes them changes the section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace WebPlugin
{
    /// <summary>
    /// One entry. strValueType is the type name that KRegParser maps to a registry value kind, and
    /// strValue holds text even for numeric or binary data.
    /// </summary>
    public class KEY_VALUE
    {
        public String strKey;
        public String strValue;
        public String strValueType; //prevent: string(default), dword, qword, multistring
    }

    public class KIniSection
    {
        private List<KEY_VALUE> m_KeyValues;
        private List<KIniSection> m_ChildSection;

        private String m_strSectionName;

        public String GetSectionName() //other than RootSection, all section must have its name
        {
            return m_strSectionName;

        }
        public List<KEY_VALUE> GetAllKeyValues()
        {
            return m_KeyValues;
        }
        /// <summary>
        /// Replaces the list reference, so the section and the caller then share one list.
        /// </summary>
        public void SetAllKeyValues(List<KEY_VALUE> kvList)
        {
            m_KeyValues = kvList;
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

        public void SetSectionName(String strSectionName)
        {
            m_strSectionName = strSectionName;
        }

        /// <summary>
        /// Appends without checking for an existing key, so a key can appear twice; GetValue and
        /// SetValue then only see the first one.
        /// </summary>
        public void AddKeyValue(String strKey, String strValue, String strValueType)
        {
            KEY_VALUE kv = new KEY_VALUE();
            kv.strKey = strKey;
            kv.strValue = strValue;
            kv.strValueType = strValueType;
            m_KeyValues.Add(kv);
        }
        public void AddKeyValue(String strKey, String strValue)
        {
            this.AddKeyValue(strKey, strValue, "string"); //default type:string
        }

        public void AddChildSection(KIniSection childSection)
        {
            m_ChildSection.Add(childSection);
        }

        //find string value by key. if not found, return null
        public String GetValue(String strKey)
        {
            List<KEY_VALUE> lstKeyValues = this.GetAllKeyValues();

            for (int i = 0; i < lstKeyValues.Count(); i++)
            {
                KEY_VALUE kv = lstKeyValues.ElementAt(i);
                // Entries with null or empty keys are skipped, and the compare ignores case, so
                // "address" finds "Address".
                if (!(String.IsNullOrEmpty(kv.strKey)) && (String.Compare(strKey, kv.strKey, true) == 0))
                {
                    return kv.strValue;
                }
            }
            return null;
        }

        public KIniSection GetChildSection(String sectionName)
        {
            foreach (KIniSection ksec in m_ChildSection)
            {
                if (String.Compare(ksec.GetSectionName(), sectionName, true) == 0)
                {
                    return ksec;
                }
            }
            return null;
        }

        public void SetValue(string strKey, string strValue)
        {
            SetValue(strKey, strValue, "string");
        }

        /// <summary>
        /// Overwrites value and type of the first case-insensitive match and returns; only when no
        /// entry matches is a new one appended.
        /// </summary>
        public void SetValue(string strKey, string strValue, string strType)
        {
            List<KEY_VALUE> lstKeyValues = this.GetAllKeyValues();

            foreach (KEY_VALUE kv in lstKeyValues)
            {
                if (String.Compare(strKey, kv.strKey, true) == 0)
                {
                    kv.strValue = strValue;
                    kv.strValueType = strType;
                    return;
                }
            }
            //if strKey is not found, then add this key-value
            AddKeyValue(strKey, strValue, strType);
        }
    }
}
