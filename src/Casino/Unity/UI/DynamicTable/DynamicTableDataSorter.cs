/*
 * Sorting processor, plus helpers that chain all enabled sorters into one comparison in which each
 * later sorter only breaks ties left by the earlier ones. DynamicPropertyDataSource skips sorters
 * in its processor pass and sorts with this chain instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public abstract class DynamicTableDataSorter : DynamicTableDataProcessor {
		public bool reverseOrder;

		public override IEnumerable<CheckableDictionary> Apply<T>(T dicts) {
			// A List argument is sorted in place; any other sequence is copied first.
			var list = dicts as List<CheckableDictionary> ?? new List<CheckableDictionary>(dicts);
			list.Sort(DictCompare);
			return list;
		}
		int DictCompare(CheckableDictionary dict1, CheckableDictionary dict2) {
			// reverseOrder negates the result, which flips the direction of this sorter only.
			return reverseOrder ? -Compare(dict1, dict2) : Compare(dict1, dict2);
		}

		protected abstract int Compare(CheckableDictionary dict1, CheckableDictionary dict2);

		public static Comparison<CheckableDictionary> Chain(DynamicTableDataProcessor[] processors) {
			Comparison <CheckableDictionary> result = null;

			foreach (var processor in processors) {
				var sorter = processor as DynamicTableDataSorter;
				if (sorter == null || !sorter.enabled) continue;
				// Follows array order. With sorters A then B, items are compared by A and fall
				// back to B when A returns 0.
				result = result == null ? new Comparison<CheckableDictionary>(sorter.DictCompare) : result.Then(sorter.DictCompare);
			}

			// Null when no enabled sorter is present, in which case callers skip sorting.
			return result;
		}
	}

	public static class DynamicTableDataSorterExtensions {
		public static Comparison<T> Then<T>(this Comparison<T> primary, Comparison<T> secondary) {
			return (x, y) =>
			{
				var result = primary(x, y);
				return result == 0 ? secondary(x, y) : result;
			};
		}

		public static Comparison<CheckableDictionary> GetChainComparison(this DynamicTableDataProcessor[] processors) {
			return DynamicTableDataSorter.Chain(processors);
		}
	}
}
