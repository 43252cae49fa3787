/*
 * Deactivates its own GameObject at Start when the screen manager's toScreen value, not its
 * current screen, is in the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI {
	public class DisableOnScreen : Behavior {
		
		public List<string> screensOnWhichToDisable;
		
		private void Start() {
			if (screensOnWhichToDisable != null && ScreenManager.IsInstanceValid() && 
				gameObject != null && screensOnWhichToDisable.Contains(ScreenManager.instance.toScreen)) {
				gameObject.SetActive (false);
			}
		}
	}
}
