/*
 * Turns off one collider once, at Start, when the screen manager's current screen is one of the
 * listed names.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI {
	public class DisableColliderOnScreens : Behavior {
		public Collider colliderToDisable;

		// list of screenNames for which you don't want the collider
		public List<string> screenNames;

		public void Start() {
			AssertTrue(colliderToDisable != null, "this.colliderToDisable was null", "collider");
			AssertTrue(screenNames != null, "this.screenNames was null", "collider");

			// Nothing happens when no valid screen manager exists, and this class never turns the
			// collider back on.
			if (ScreenManager.IsInstanceValid() && screenNames.Contains(ScreenManager.instance.GetCurrentScreen())) {
				colliderToDisable.enabled = false;
			}

		}
	}
}
