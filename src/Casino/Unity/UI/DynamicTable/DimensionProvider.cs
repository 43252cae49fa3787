/*
 * Abstract source of an integer dimension. GetDimensionOrDefault returns defaultValue, which is 1
 * unless given, when the provider is null.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public abstract class DimensionProvider : Behavior {
		public abstract int dimension { get; }

		public static int GetDimensionOrDefault(DimensionProvider provider, int defaultValue = 1) {
			if (provider == null) return defaultValue;
			return provider.dimension;
		}
	}
}
