/*
 * Orders table rows by the value under one key, using the default comparer when both rows have
 * that key. Rows missing the key come after rows that have it, or before them when
 * dictWhichContainsKeyGoesSecond is set. Two rows without the key compare equal.
 */
using UnityEngine;
using System.Collections;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
    public class KeyValueSort : DynamicTableDataSorter
    {
        public string key;
        public bool dictWhichContainsKeyGoesSecond;

        protected override int Compare(CheckableDictionary dict1, CheckableDictionary dict2)
        {
            bool dict1HasKey = dict1.Contains(key);
            bool dict2HasKey = dict2.Contains(key);
            if (dict1HasKey && dict2HasKey)
            {
                // Comparer.Default throws when neither value implements IComparable.
                return System.Collections.Comparer.Default.Compare(dict1.GetObject(key), dict2.GetObject(key));
            }
            else if (dict1HasKey)
            {
                return dictWhichContainsKeyGoesSecond ? 1 : -1;
            }
            else if (dict2HasKey)
            {
                return dictWhichContainsKeyGoesSecond ? -1 : 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
