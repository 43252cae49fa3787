/*
 * Pool-aware variant that sets the collider's enabled state each time an instance is retrieved
 * from the pool, instead of once at Start.
 */
using UnityEngine;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.Unity.UI {
	public class DisablePoolableColliderOnScreens : DisableColliderOnScreens, IPoolable {
		/// <summary>
		/// Hides the base Start so that only the null checks run here, and the screen test moves to
		/// OnRetrievedFromPool.
		/// </summary>
		new public void Start() {
			AssertTrue(colliderToDisable != null, "this.colliderToDisable was null", "collider");
			AssertTrue(screenNames != null, "this.screenNames was null", "collider");
		}

		public void OnRetrievedFromPool() {
			if (ScreenManager.IsInstanceValid() && screenNames.Contains(ScreenManager.instance.GetCurrentScreen())) {
				colliderToDisable.enabled = false;
			} else {
				// Sets enabled explicitly on every retrieval, so the state left from an earlier
				// use of a pooled instance does not carry over.
				colliderToDisable.enabled = true;
			}
		}
		
		public void OnReturnedToPool(GameObject instance) {}
	}
}
