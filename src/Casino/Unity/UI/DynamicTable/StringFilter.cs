/*
 * Keeps a row when any entry's key holds a string exactly equal to the entry's value, optionally
 * ignoring case. Unlike a substring search, "Cab" does not match "ab". An empty entries list keeps
 * every row, and a row with no matching entry is dropped.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
    public class StringFilter : DynamicTableFilter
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
                for(int i = 0, max = entries.Count; i < max; i++)
                {
                    bool stringFound = false;
                    if (dict.Contains(entries[i].key))
                    {
                        // Passing null as the default lets a missing value count as no match
                        // instead of being compared.
                        var dictValueString = dict.GetString(entries[i].key, null);
                        if (dictValueString != null)
                        {
                            if (entries[i].caseSensitive)
                            {
                                stringFound = dictValueString == entries[i].value;
                            }
                            else
                            {
                                // Both sides are lowercased with the current culture, so "ABC"
                                // equals "abc".
                                stringFound = dictValueString.ToLower() == entries[i].value.ToLower();
                            }
                        }
                    }
                    if (stringFound)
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
