/*
 * Sorts rows in two groups split by a boolean read from subsetKey, and each group is ordered by
 * its own key and direction. Two flagged rows are compared with keyPresentSubset, two unflagged
 * rows with keyNotPresentSubset, and a mixed pair by the subsetKey value itself, reversed when
 * reverseOrderSubset is set. CompareHelper puts rows lacking a key after rows having it, or before
 * them when dictWhichContainsKeyGoesSecond is set.
 */
using UnityEngine;
using System.Collections;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
    public class KeyValueSubsort : DynamicTableDataSorter
    {
        [System.Serializable]
        public class Subset
        {
            public string key;
            public bool reverseSort;
        }
        public string subsetKey;
        public bool reverseOrderSubset;
        public Subset keyPresentSubset;
        public Subset keyNotPresentSubset;
        public bool dictWhichContainsKeyGoesSecond;

        protected override int Compare(CheckableDictionary dict1, CheckableDictionary dict2)
        {
            // Read with a default of false, so a row without the flag joins the unflagged group.
            bool dict1Subset = dict1.GetBool(subsetKey, false);
            bool dict2Subset = dict2.GetBool(subsetKey, false);
            if (dict1Subset && dict2Subset)
            {
                return CompareHelper(dict1, dict2, this.keyPresentSubset.key, this.keyPresentSubset.reverseSort);
            }
            else if (!dict1Subset && !dict2Subset)
            {
                return CompareHelper(dict1, dict2, this.keyNotPresentSubset.key, this.keyNotPresentSubset.reverseSort);
            }
            else
            {
                // Example: when both rows store booleans, the default comparer ranks false before
                // true, so unflagged rows lead unless reverseOrderSubset is set.
                return CompareHelper(dict1, dict2, this.subsetKey, this.reverseOrderSubset);
            }
        }

        private int CompareHelper(CheckableDictionary dict1, CheckableDictionary dict2, string key, bool isReverse)
        {
            bool dict1HasKey = dict1.Contains(key);
            bool dict2HasKey = dict2.Contains(key);
            if (dict1HasKey && dict2HasKey)
            {
                // Negating the comparison flips the order, but isReverse does not affect where
                // rows missing the key are placed.
                return isReverse ? -System.Collections.Comparer.Default.Compare(dict1.GetObject(key), dict2.GetObject(key)) : System.Collections.Comparer.Default.Compare(dict1.GetObject(key), dict2.GetObject(key));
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
