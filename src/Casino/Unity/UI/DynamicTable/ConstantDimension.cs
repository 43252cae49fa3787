/*
 * Supplies a fixed dimension that is set in the inspector.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public class ConstantDimension : DimensionProvider {
		public int value;

		public override int dimension { get { return value; } }
	}
}
