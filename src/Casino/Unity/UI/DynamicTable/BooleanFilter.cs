/*
 * Keeps a dictionary if any one entry matches, which makes the entries an OR. An empty entry list
 * keeps everything.
 */
using System.Collections.Generic;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public class BooleanFilter : DynamicTableFilter {
		[System.Serializable]
		public struct FilterEntries {
			public string key;
			public bool value;
			public bool useTrueForNonBoolValues;
			public bool useFalseForNoKey;
		}

		public List<FilterEntries> entries;

		protected override bool Filter(CheckableDictionary dict) {
			if (entries.Count == 0) return true;

			for (int i = 0, c = entries.Count; i < c; i++) {
				bool result = false;

				if (dict.Contains(entries[i].key)) {
					result = dict.GetBool(entries[i].key, entries[i].useTrueForNonBoolValues) == entries[i].value;
				} else {
					// For a missing key the result is value XOR useFalseForNoKey. For example,
					// value true with useFalseForNoKey true gives false, and with useFalseForNoKey
					// false gives true.
					result = entries[i].useFalseForNoKey ^ entries[i].value;
				}

				if (result) return true;
			}

			return false;
		}
	}
}
