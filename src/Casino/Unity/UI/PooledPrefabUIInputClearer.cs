/*
 * Clears an NGUI input's text each time its pooled prefab is taken from the pool and can then
 * submit the empty value. Returning the prefab to the pool does nothing.
 */
using UnityEngine;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.Unity.UI
{
	public class PooledPrefabUIInputClearer : Behavior, IPoolable
	{
		[SerializeField]
		private bool shouldSubmit;

		[SerializeField]
		private UIInput uiInput;

		public void OnRetrievedFromPool()
		{
			uiInput.value = string.Empty;
			if (shouldSubmit)
			{
				uiInput.Submit();
			}
		}

		public void OnReturnedToPool(GameObject gameObject)
		{
		}
	}
}
