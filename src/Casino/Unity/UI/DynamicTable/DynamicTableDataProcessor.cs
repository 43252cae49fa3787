/*
 * Base for components that transform a sequence of row dictionaries. DynamicPropertyDataSource
 * orders them by priority, lowest first.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public abstract class DynamicTableDataProcessor : Behavior {
		public int priority = 0;

		public abstract IEnumerable<CheckableDictionary> Apply<T>(T dicts) where T : IEnumerable<CheckableDictionary>;

		public virtual void OnEnable() { }
	}
}
