using System;
using System.Collections.Generic;
using System.Linq;

namespace CynoTecRDP
{
    /// <summary>
    /// strValueType is one of "string", "dword", "qword", "multistring" or "binary", and it chooses
    /// the registry kind used when the value is written back.
    /// </summary>
    public class KEY_VALUE
    {
        public string strKey;
        public string strValue;
        public string strValueType;
    }

    /// <summary>
    /// One node of a section tree. Child sections mirror registry subkeys, and key lookups ignore
    /// case.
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
        /// Appends without checking for an existing key, so duplicate keys can coexist; GetValue
        /// returns the first of them.
        /// </summary>
        public void AddKeyValue(string strKey, string strValue, string strValueType)
        {
            KEY_VALUE kPair = new KEY_VALUE();
            kPair.strKey = strKey;
            kPair.strValue = strValue;
            kPair.strValueType = strValueType;
            m_KeyValues.Add(kPair);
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
        /// Keys compare case-insensitively. Pairs with null or empty keys are skipped, and null is
        /// returned when nothing matches.
        /// </summary>
        public string GetValue(string strKey)
        {
            List<KEY_VALUE> m_KeyValues = GetAllKeyValues();

            for (int k = 0; k < m_KeyValues.Count(); k++)
            {
                KEY_VALUE pair = m_KeyValues.ElementAt(k);
                if ((!string.IsNullOrEmpty(pair.strKey)) &&
                    (string.Compare(strKey, pair.strKey, true) == 0))
                {
                    return pair.strValue;
                }
            }
            return null;
        }

        public KIniSection GetChildSection(string sectionName)
        {
            foreach (KIniSection section in m_ChildSection)
            {
                // Returns the first child whose name matches case-insensitively, or null.
                if (string.Compare(section.GetSectionName(), sectionName, true) == 0)
                {
                    return section;
                }
            }

            return null;
        }

        public void SetValue(string strKey, string strValue)
        {
            SetValue(strKey, strValue, "string");
        }

        /// <summary>
        /// Updates the first matching key in place and replaces its type as well; only when no key
        /// matches is a new pair appended.
        /// </summary>
        public void SetValue(string strKey, string strValue, string strType)
        {
            List<KEY_VALUE> m_KeyValues = GetAllKeyValues();
            foreach (KEY_VALUE pair in m_KeyValues)
            {
                if (string.Compare(strKey, pair.strKey, true) == 0)
                {
                    pair.strValue = strValue;
                    pair.strValueType = strType;
                    return;
                }
            }
            AddKeyValue(strKey, strValue, strType);
        }
    }
}
