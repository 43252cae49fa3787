/*
 * Sets up a 1×1 widget whose depth comes from the inspector offset, and looks up its panel on
 * enable if none is set.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI {
	public class DepthWidget : UIWidget {
		public int depthOffset;

		protected override void Awake() {
			base.Awake();

			mWidth = 1;
			mHeight = 1;

			depth = depthOffset;
		}

		protected void OnEnable() {
			base.OnEnable();
			panel = panel ?? UIPanel.Find(transform, false);
		}
	}
}
