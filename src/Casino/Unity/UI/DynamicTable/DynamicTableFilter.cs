/*
 * Filtering processor that keeps the dictionaries for which Filter returns true, or false when
 * reverseFilter is set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public abstract class DynamicTableFilter : DynamicTableDataProcessor {
		public bool reverseFilter;

		public override IEnumerable<CheckableDictionary> Apply<T>(T dicts) {
			// Lazy: Filter only runs when the result is enumerated.
			return dicts.Where(arg => reverseFilter ^ Filter(arg));
		}
		protected abstract bool Filter(CheckableDictionary dict);
	}
}
