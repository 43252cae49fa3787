/*
 * Spawns a pooled VFX prefab under an anchor and reports completion through a callback. RequestVFX
 * saves the callback and asks PrefabPoolManager for an instance. When a positive lifetime is set,
 * a coroutine recycles the instance after that delay and calls back with true. Disabling or
 * destroying the component calls any still-saved callback with false and returns the pending
 * request and the loaded instance to the pool.
 */
using System.Collections;
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.UI
{
    public class GenericVFXLoader : Wellezo.Casino.Unity.Behavior
    {
        GameObject vfxLoadedGameobject = null;

        [SerializeField, RequireField]
        public string vfxPrefabName = null;

        [SerializeField, RequireField]
        public float vfxLifeTimeInSeconds;

        [SerializeField, RequireField]
        private GameObject anchorPoint;

        public bool playOnEnable;

        private VFXCompleteHandler savedCallback = null;

        void OnDestroy()
        {
            CleanupVFX();
        }

        void OnDisable()
        {
            CleanupVFX();
        }

        private void CleanupVFX()
        {
            if (this.savedCallback != null)
            {
                this.savedCallback(false);
            }

            this.savedCallback = null;

            if (!BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                // By this point the callback has already been reported and cleared, but the loaded
                // instance reference is left as it is.
                return;
            }

            BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            BehaviorSingleton<PrefabPoolManager>.instance.Recycle(this.vfxLoadedGameobject);

            this.vfxLoadedGameobject = null;
        }

        public void RequestVFX(VFXCompleteHandler callback)
        {
            this.savedCallback = callback;
            if (!string.IsNullOrEmpty(vfxPrefabName))
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, vfxPrefabName, this.anchorPoint.transform,
                    delegate(GameObject prefab)
                    {
                        vfxLoadedGameobject = prefab;
                        // With a lifetime of zero or less, the instance stays until disable or
                        // destroy recycles it.
                        if (vfxLifeTimeInSeconds > 0.0f)
                        {
                            StartCoroutine(WaitAndRecycle(vfxLoadedGameobject, vfxLifeTimeInSeconds, callback));
                        }
                    });
            }
        }

        private IEnumerator WaitAndRecycle(GameObject fxInstance, float waitTime, VFXCompleteHandler callback)
        {
            yield return new WaitForSeconds(waitTime);

            BehaviorSingleton<PrefabPoolManager>.instance.Recycle(fxInstance);

            // Execute parameter callback delegate once animations complete.
            if (callback != null)
            {
                // The saved callback is cleared only if no newer request has replaced it, so a
                // later cleanup does not report this finished effect as failed.
                if (this.savedCallback == callback)
                {
                    this.savedCallback = null;
                }
                callback(true);
            }

            this.vfxLoadedGameobject = null;
        }

        //For re-activate objects
        void OnEnable()
        {
            if (this.playOnEnable)
            {
                this.RequestVFX(this.savedCallback);
            }
        }
    }
}
