/*
 * Returns a GameObject to the prefab pool after a set lifetime, starting the wait each time the
 * component is enabled.
 */
using UnityEngine;
using System.Collections;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.UI.Vfx
{
	public class VfxRecycler : Behavior {

		private GameObject vfxGameObject;
		private float vfxLifeTime;

		public void Initialize(GameObject gameObject, float lifeTime)
		{
			vfxGameObject = gameObject;
			vfxLifeTime = lifeTime;
		}

		/// <summary>
		/// VfxHandler adds this while inactive and calls Initialize before activating, so the wait
		/// uses the set lifetime.
		/// </summary>
		private void OnEnable()
		{
			StartCoroutine(WaitAndRecycle());
		}

		private IEnumerator WaitAndRecycle()
		{
			yield return new WaitForSeconds(vfxLifeTime);
			if(vfxGameObject != null)
			{
				PrefabPoolManager.instance.Recycle(vfxGameObject);
			}
		}
	}
}
