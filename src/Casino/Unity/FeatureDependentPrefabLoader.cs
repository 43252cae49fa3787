/*
 * Instantiates one of two pooled prefabs, chosen by whether a list of features is available, and
 * raises OnPrefabInstantiated with the instance one frame later. In Start it either requests every
 * feature and waits for the callbacks, or checks the feature cache once and decides at once.
 * DoPrefabCreation is guarded by haveStartedPrefabLoad, so only the first decision that names a
 * prefab issues a pool request. A single failure picks the not-loaded prefab, while success needs
 * one callback per required feature. OnDestroy cancels the pending next-frame invoke, the pool
 * request and each feature handle.
 */
namespace Wellezo.Casino.Unity
{
    using UnityEngine;

    using Wellezo.Casino.FeatureFramework;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Unity.ObjectPool;
    using Wellezo.Casino.Utility;

    public class FeatureDependentPrefabLoader : Behavior
    {
        public delegate void PrefabInstantiated(GameObject instance);
        public event PrefabInstantiated OnPrefabInstantiated;
        /// <summary>
        /// Names looked up in CasinoApp.instance.features; the array length also sets how many
        /// success callbacks are needed before the loaded prefab is chosen.
        /// </summary>
        public string[] requiredFeatures;

        public string featuresLoadedPrefab;
        public string featuresNotLoadedPrefab;

        /// <summary>
        /// When true, Start requests the features and waits; when false, Start only checks the
        /// cache once.
        /// </summary>
        public bool shouldRequestFeatures = false;

        /// <summary>
        /// Compared against requiredFeatures.Length; it does not record which names have succeeded.
        /// </summary>
        int finishedFeatureRequests = 0;
        bool haveStartedPrefabLoad = false;
        /// <summary>
        /// Allocated only when shouldRequestFeatures is true, and OnDestroy relies on the same flag
        /// to know the array exists.
        /// </summary>
        Wellezo.Casino.Utility.ICancelable[] requiredFeatureHandles;

        private void Start()
        {
            if (shouldRequestFeatures)
            {
                // The array must exist before RequestAllFeatures fills it by index.
                requiredFeatureHandles = new Wellezo.Casino.Utility.ICancelable[requiredFeatures.Length];
                RequestAllFeatures();
            }
            else
            {
                // With an empty requiredFeatures array the check returns true, so the loaded
                // prefab is requested straight away.
                DoPrefabCreation(CheckIfRequiredFeaturesAreLoaded());
            }
        }

        void OnDestroy()
        {
            // Removes the pending next-frame event queued by PrefabLoaded so it is not run after
            // destruction.
            CasinoUtility.CancelInvokeByRequester(this);
            // The pool manager may already be gone during teardown, so it is checked before this
            // object's outstanding request is removed.
            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            }

            if (shouldRequestFeatures)
            {
                for (int i = 0, iMax = requiredFeatureHandles.Length; i < iMax; i++)
                {
                    requiredFeatureHandles[i].Cancel();
                }
            }
        }

        void DoPrefabCreation(bool wasFeatureLoadSuccessful)
        {
            // Once a request has been issued, later success or failure callbacks are ignored.
            if (haveStartedPrefabLoad)
            {
                return;
            }

            string prefabName = featuresNotLoadedPrefab;

            if (wasFeatureLoadSuccessful)
            {
                prefabName = featuresLoadedPrefab;
            }
            
            // If the chosen name is null or empty, nothing is requested and haveStartedPrefabLoad
            // stays false, so a later callback can still pick the other prefab.
            if (string.IsNullOrEmpty(prefabName))
            {
                return;
            }

            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, prefabName, transform, PrefabLoaded);
            haveStartedPrefabLoad = true;
        }

        void RequestAllFeatures()
        {
            // Reset so that counting starts from zero.
            finishedFeatureRequests = 0;

            for (int i = 0, imax = requiredFeatures.Length; i < imax; i++)
            {
                requiredFeatureHandles[i] = CasinoApp.instance.features.Request<Feature>(requiredFeatures[i], FeatureInitializedHandler, FeatureFailedHandler, false);
            }
        }

        bool CheckIfRequiredFeaturesAreLoaded()
        {
            for (int i = 0, imax = requiredFeatures.Length; i < imax; i++)
            {
                // Returns false at the first name missing from the cache.
                var feature = CasinoApp.instance.features.GetCached<Feature>(requiredFeatures[i]);
                if (feature == null)
                {
                    return false;
                }
            }

            return true;
        }

        #region -- FeatureInitializedHandler -------
        void FeatureInitializedHandler(Feature genericFeature)
        {
            if (haveStartedPrefabLoad)
            {
                return;
            }
            // Example: with three required features, the third success brings the count to 3 and
            // requests the loaded prefab.
            finishedFeatureRequests++;

            if (finishedFeatureRequests >= requiredFeatures.Length)
            {
                DoPrefabCreation(true);
            }
        }
        #endregion


        void FeatureFailedHandler()
        {
            // Any single failure selects the not-loaded prefab unless a prefab was already
            // requested.
            DoPrefabCreation(false);
        }

        void PrefabLoaded(GameObject prefabObject)
        {
            // The event is raised on the next frame rather than inside the pool callback, and only
            // if it has subscribers.
            CasinoUtility.InvokeOnNextFrame(this, () => 
                                                {
                                                    if (OnPrefabInstantiated != null)
                                                    {
                                                        OnPrefabInstantiated(prefabObject);
                                                    }
                                                });
        }
    }
}
