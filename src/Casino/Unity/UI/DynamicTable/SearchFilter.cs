/*
 * Keeps a row when any entry's key holds a string that contains the entry's value as a substring,
 * optionally ignoring case. An empty entries list keeps every row. With entries present, a row
 * matching none of them is removed.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
    public class SearchFilter : DynamicTableFilter
    {
        [System.Serializable]
        public struct FilterEntries
        {
            public string key;
            public string value;
            public bool caseSensitive;
        }

        public List<FilterEntries> entries;

        protected override bool Filter(CheckableDictionary dict)
        {
            if (entries.Count == 0)
            {
                return true;//No filters... so don't filter anything
            }
            else
            {
                for (int i = 0, max = entries.Count; i < max; i++)
                {
                    bool valueContainsKey = false;
                    if (dict.Contains(entries[i].key))
                    {
                        // A key whose value cannot be read as a string falls back to an empty
                        // value.
                        string value = dict.GetString(entries[i].key, string.Empty);
                        if (entries[i].caseSensitive)
                        {
                            // Example: for the row value "Cab", the entry value "ab" matches with
                            // case sensitivity, while "AB" matches only when caseSensitive is
                            // false.
                            valueContainsKey = value.Contains(entries[i].value);
                        }
                        else
                        {
                            // ToLower uses the current culture on both sides.
                            valueContainsKey = value.ToLower().Contains(entries[i].value.ToLower());
                        }
                    }
                    if (valueContainsKey)
                    {
                        // The first matching entry decides, so the remaining entries are not
                        // checked.
                        return true;
                    }
                }

                
                return false;
            }
        }
    }
}
