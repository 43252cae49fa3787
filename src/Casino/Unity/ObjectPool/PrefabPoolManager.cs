using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Config;

namespace Wellezo.Casino.Unity.ObjectPool
{
    /// <summary>
    /// This class can only be used for loading prefabs from your www or resources folder.
    /// Requesting game objects directly
    /// </summary>
    public class PrefabPoolManager : BehaviorSingleton<PrefabPoolManager>
    {
        /// <summary>
        /// Struct containing unique information for which requests have been made by whom.
        /// </summary>
        private struct PrefabRequest
        {
            /// <summary>
            /// Public so RemovePrefabRequest and OnDestroy can match requests by requester alone.
            /// </summary>
            public readonly object requester;
            private readonly string prefabName;
            private readonly Transform targetParent;
            private readonly PrefabLoadedHandler callback;

            public PrefabRequest(object requester, string prefabName, Transform targetParent, PrefabLoadedHandler callback)
            {
                this.requester = requester;
                this.prefabName = prefabName;
                this.targetParent = targetParent;
                this.callback = callback;
            }

            /// <summary>
            /// Uses all four fields, matching Equals. requester and prefabName must be non-null or
            /// this throws; a null parent or callback hashes as 0.
            /// </summary>
            public override int GetHashCode()
            {
                int result = 17;
                result = 31 * result + requester.GetHashCode();
                result = 31 * result + prefabName.GetHashCode(); 
                result = 31 * result + (targetParent == null ? 0 : targetParent.GetHashCode()); 
                result = 31 * result + (callback == null ? 0 : callback.GetHashCode());
                return result;
            }

            public override bool Equals(object other)
            {
                if(!(other is PrefabRequest))
                {
                    return false;
                }

                PrefabRequest otherPrefabRequest = (PrefabRequest)other;

                // requester is compared by reference, the callback by delegate target and method,
                // and the parent with Unity's object equality.
                return requester == otherPrefabRequest.requester &&
                callback == otherPrefabRequest.callback &&
                prefabName == otherPrefabRequest.prefabName &&
                targetParent == otherPrefabRequest.targetParent;
            }
        };

        /// <summary>
        /// This tracks outstanding prefab requests, so we can cull requests that are no longer valid
        /// Ex: A screen is created and immediately destroyed. This is to prevent orphaned/duplicated UI from appearing
        /// </summary>
        private readonly List<PrefabRequest> prefabRequests = new List<PrefabRequest>();

        /// <summary>
        /// Set while CleanAllPools runs, so any Recycle reached during that destruction destroys
        /// the object instead of returning it to a pool being torn down.
        /// </summary>
        private bool allPoolsBeingDestroyed;
        private bool isDestroyed;

        /// <summary>
        /// Resolves the variant name through PrefabVariantConfig; everything after that is as in
        /// RequestInstance.
        /// </summary>
        public void RequestVariantInstance(object requester, string prefabName, string variant, Transform targetParent, PrefabLoadedHandler callback)
        {
            string variantPrefabName = PrefabVariantConfig.instance.GetVariantPrefabName(prefabName, variant);

            RequestInstance(requester, variantPrefabName, targetParent, callback);
        }

        /// <summary>
        /// Works for prefab files that dont have assets included
        /// </summary>
        public void RequestInstance(object requester, string prefabName, Transform targetParent, PrefabLoadedHandler callback)
        {
            AssertTrue(!string.IsNullOrEmpty(prefabName), "prefabName was null or empty", "prefab");
            AssertTrue(null != requester, "requester was null", "prefab");

            //Track the asset load requests
            prefabRequests.Add(new PrefabRequest(requester, prefabName, targetParent, callback));

            PrefabPool prefabPool = GetPool(prefabName);
            // A pool whose prefab reference is gone is treated as missing and the asset is loaded
            // again.
            bool loadFromNetwork = prefabPool == null || prefabPool.prefabInstance == null;

            if (loadFromNetwork)
            {
                AssetManager.instance.Load<GameObject>(requester, prefabName, delegate (string name, Object loadedObject)
                {
                    // The name the loader reports must equal prefabName, or OnAssetLoaded will not
                    // find the tracked request and will do nothing.
                    OnAssetLoaded(requester, name, targetParent, loadedObject, callback);
                });
            }
            else if (callback != null)
            {
                //Make this consistent with the process of loading a new asset by having the callback being processed on the next frame still.
                CasinoUtility.InvokeOnNextFrame(this, delegate
                {
                    // The pool's prefab is read when the deferred call runs, not when the request
                    // is made.
                    OnAssetLoaded(requester, prefabName, targetParent, prefabPool.prefabInstance, callback);
                });
            }
        }

        /// <summary>
        /// Steps run in order: drop the load if the request was cancelled, report invalid assets or
        /// a destroyed manager with null, create the pool on first load, hand out an instance, then
        /// untrack the request.
        /// </summary>
        private void OnAssetLoaded(object requester, string prefabName, Transform targetParent, Object loadedObject, PrefabLoadedHandler callback)
        {
            PrefabRequest prefabRequest = new PrefabRequest(requester, prefabName, targetParent, callback);

            //The request no longer exists, so don't process the load request.
            if (!prefabRequests.Contains(prefabRequest))
            {
                return;
            }

            GameObject gameObject = loadedObject as GameObject;
            // On this path the request stays tracked.
            if (null == gameObject)
            {
                Log.instance.Error("prefabName={0} is not a valid prefab file.", prefabName);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            if(isDestroyed)
            {
                //We have already been destroyed, so don't set this up.
                callback(null);
                return;
            }

            //Create an object pool out of the prefab
            PrefabPool pool = GetPool(prefabName);

            //Create the pool out of the prefab if we don't have one yet.
            if (null == pool)
            {
                pool = PrefabPool.CreatePool(transform, gameObject);
            }
            // A pool that has lost its prefab takes the freshly loaded one.
            else if (null == pool.prefabInstance)
            {
                pool.prefabInstance = gameObject;
            }

            if (callback != null)
            {
                callback(pool.RequestInstance(targetParent));
            }

            prefabRequests.Remove(prefabRequest);
        }

        /// <summary>
        /// Removing the asset handlers first stops further load callbacks. Dropping the tracked
        /// entries then makes any callback already queued for the next frame find no match and
        /// return.
        /// </summary>
        public void RemovePrefabRequest(object requesterToRemove)
        {
            if (AssetManager.IsInstanceValid())
            {
                //Ensure if we cancel a prefab request that it prevents dispatching of asset load.
                AssetManager.instance.RemoveRequestHandlersForObject(requesterToRemove);
            }

            //Then remove those requests that are left over
            prefabRequests.RemoveAll(request => request.requester == requesterToRemove);
        }

        /// <summary>
        /// Primes the pool with the specified prefab and number of instances.
        /// </summary>
        public void PrimePool(string prefabName, PrefabLoadedHandler callback = null, int instancesToPrime = 0)
        {
            PrefabPool pool = GetPool(prefabName);

            if (pool == null)
            {
                AssetManager.instance.Load<GameObject>(gameObject, prefabName, delegate (string name, Object loadedObject)
                {
                    GameObject gameObject = loadedObject as GameObject;
                    if (null == gameObject)
                    {
                        Log.instance.Warning("prefabName={0} is not a valid prefab file.", prefabName);

                        if (callback != null)
                        {
                            callback(null);
                        }
                        return;
                    }

                    // After destruction the callback is never called on this path.
                    if (isDestroyed)
                    {
                        return;
                    }

                    // Looked up again because another load may have created the pool while this
                    // one was pending.
                    pool = GetPool(prefabName);
                    if (pool == null)
                    {
                        pool = PrefabPool.CreatePool(transform, gameObject);
                    }

                    pool.PrimeInstances(instancesToPrime);

                    if(callback != null)
                    {
                        callback(gameObject);
                    }
                });
            }
            else
            {
                // With a cached pool the callback runs in the same call; after a load it runs
                // later.
                pool.PrimeInstances(instancesToPrime);
                if (callback != null)
                {
                    callback(pool.prefabInstance);
                }
            }
        }

        //Returns an object to the pool
        public bool Recycle(GameObject objectToRecycle)
        {
            if (null == objectToRecycle)
            {
                Log.instance.Channel(PrefabPool.Channel, "Asked to recycle a null gameObject. Taking no action.");
                return false;
            }

            // Pools are found by the object's name, so only objects still carrying their prefab
            // name can be recycled; a renamed object is destroyed instead.
            PrefabPool objectPool = GetPool(objectToRecycle.name);

            if (null == objectPool || allPoolsBeingDestroyed)
            {
                Log.instance.Channel(PrefabPool.Channel, "Unable to recycle gameObject={0} because there is no pool for that prefab", objectToRecycle.name);

                //When we attempt to recycle something that has not been created by the pool
                //we destroy it
                GameObject.Destroy(objectToRecycle);
                return false;
            }
            
            bool result = objectPool.Recycle(objectToRecycle);
            Log.instance.Channel(PrefabPool.Channel, "Recycling gameObject={0} to pool={1}. successful={2}", objectToRecycle.name, objectPool.name, result);
            
            return result;
        }

        /// <summary>
        /// Cancels outstanding asset callbacks for every tracked requester; isDestroyed then makes
        /// late callbacks return null or do nothing.
        /// </summary>
        public void OnDestroy()
        {
            //Ensure we no longer have anymore callbacks.
            foreach(PrefabRequest prefabRequest in prefabRequests)
            {
                if (AssetManager.IsInstanceValid())
                {
                    AssetManager.instance.RemoveRequestHandlersForObject(prefabRequest.requester);
                }
            }
            prefabRequests.Clear();

            isDestroyed = true;

            CasinoUtility.CancelInvokeByRequester(this);
        }

        /// <summary>
        /// Linear search over direct children only, first name match wins; a null or empty name
        /// never has a pool.
        /// </summary>
        private PrefabPool GetPool(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return null;
            }

            foreach (Transform child in transform)
            {
                if (child.gameObject != null && child.gameObject.name == prefabName)
                {
                    return child.GetComponent<PrefabPool>();
                }
            }
            return null;
        }

        public void CleanAllPools()
        {
            // DestroyImmediate removes the pools at once, so a request made later in the same
            // frame builds fresh pools instead of finding ones pending destruction.
            allPoolsBeingDestroyed = true;
            PrefabPool[] pools = gameObject.GetComponentsInChildren<PrefabPool>();

            if (pools != null && pools.Length > 0)
            {
                for (int i = 0, count = pools.Length; i < count; ++i)
                {
                    DestroyImmediate(pools[i].gameObject);
                }
            }
            allPoolsBeingDestroyed = false;
        }
    }
}
