/*
 * Hooks run when an object is taken from or returned to a pool, and a callback type that receives
 * a loaded prefab.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.ObjectPool
{
	public delegate void PrefabLoadedHandler(GameObject prefab);
	
	public interface IPoolable
	{
		void OnRetrievedFromPool();
		void OnReturnedToPool(GameObject instance);
	}
}
