/*
 * Runs one of two inspector-configured event lists depending on whether a named feature is
 * available. Start uses the cached feature if there is one. Otherwise it requests the feature, or
 * treats it as failed at once when allowFeatureRequest is off. The result handlers then execute
 * the success or failure list. EnableGameObject and DisableGameObject toggle target, which
 * defaults to this object.
 */
namespace Wellezo.Casino.Unity
{
    using System.Collections.Generic;
    using UnityEngine;

    using Wellezo.Casino;
    using Wellezo.Casino.FeatureFramework;
    using Wellezo.Casino.Utility;

    public class FeatureInitializationChecker : Behavior
    {
        [HideInInspector]
        public string featureName;

        [TooltipAttribute("Target GameObject to enable or disable. Defaults to this game object if not specified.")]
        public GameObject target;

        [HideInInspector]
        public List<EventDelegate> OnFeatureInitializationFailed = new List<EventDelegate>();
        [HideInInspector]
        public List<EventDelegate> OnFeatureInitializationSucceeded = new List<EventDelegate>();

        /// <summary>
        /// Starts as the shared empty cancelable, so OnDestroy can call Cancel unconditionally even
        /// when no request was made.
        /// </summary>
        Wellezo.Casino.Utility.ICancelable featureFeatureRequest = Wellezo.Casino.Utility.EmptyCancelable.Instance;

        public bool allowFeatureRequest = true;

        public void Start()
        {
            AssertTrue(!string.IsNullOrEmpty(featureName), "this.featureName was null or empty", "feature");
            // Defaulting here means EnableGameObject and DisableGameObject act on this object when
            // target is left unset.
            if (target == null)
            {
                target = gameObject;
            }

            Feature feature = CasinoApp.instance.features.GetCached<Feature>(featureName);
            
            if (feature == null)
            {
                if (allowFeatureRequest == true)
                {
                    featureFeatureRequest = CasinoApp.instance.features.Request<Feature>(featureName, OnFeatureLoaded, OnFeatureFailed, false);
                }
                else
                {
                    // Fails synchronously, so the failure list runs before Start returns.
                    OnFeatureFailed();
                }
            }
            else
            {
                OnFeatureLoaded(feature);
            }
        }

        void OnDestroy()
        {
            featureFeatureRequest.Cancel();
        }

        void OnFeatureLoaded(Feature feature)
        {
            // Lists without a valid delegate are skipped.
            if (EventDelegate.IsValid(OnFeatureInitializationSucceeded))
            {
                EventDelegate.Execute(OnFeatureInitializationSucceeded);
            }
        }

        void OnFeatureFailed()
        {
            if (EventDelegate.IsValid(OnFeatureInitializationFailed))
            {
                EventDelegate.Execute(OnFeatureInitializationFailed);
            }
        }

        public void DisableGameObject()
        {
            // Unity reports a destroyed object as null, so the target may be gone even after Start
            // assigned it.
            if (target != null)
            {
                target.SetActive(false);
            }
        }

        public void EnableGameObject()
        {
            if (target != null)
            {
                target.SetActive(true);
            }
        }
    }
}
