/*
 * Loads the features a screen depends on and reports when the required ones have arrived or when
 * one of them has failed. The pending lists either come serialized or are filled by
 * RegisterFeatureDependencies from FeatureDependency components in the children. LoadFeatures then
 * requests each pending feature and keeps the cancel handles. Per-request wrapper objects remove
 * their request from the lists on completion. They raise OnFeaturesLoaded once no required request
 * is pending, or cancel everything and raise OnFeaturesFailedToLoad when a required one fails.
 */
using System.Collections.Generic;

namespace Wellezo.Casino.Unity.UI
{
    using Wellezo.Casino.FeatureFramework;
    using Wellezo.Casino.Utility;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino;
    using System;
    using UnityEngine;

    public class ScreenFeatureDependencies : Behavior
    {
        public const string Channel = "ScreenFeatureDependencies";

        public event OnFeaturesLoadedHandler OnFeaturesLoaded;

        public event OnFeatureFailedToLoadHandler OnFeaturesFailedToLoad;

        /// <summary>
        /// Every request not yet completed, required or optional. FeatureRequest compares by value,
        /// so Remove drops the first request with the same name, refresh and required flags.
        /// </summary>
        [SerializeField]
        private List<FeatureRequest> allFeaturesPending = new List<FeatureRequest>();

        /// <summary>
        /// The subset of allFeaturesPending whose completion the screen waits for; the same request
        /// objects appear in both lists.
        /// </summary>
        [SerializeField]
        private List<FeatureRequest> requiredFeaturesPending = new List<FeatureRequest>();

        /// <summary>
        /// One handle per request sent by LoadFeatures, canceled on destroy or when a required
        /// feature fails.
        /// </summary>
        private ICancelable[] featureHandles = new ICancelable[0];

        private void OnDestroy()
        {
            RemoveAllInitializationHandlers();
        }

        public void RegisterFeatureDependencies()
        {
            FeatureDependency[] featureDependencies = this.GetComponentsInChildren<FeatureDependency>();

            foreach(FeatureDependency featureDependency in featureDependencies)
            {
                bool isRequired = featureDependency.RequiredToLoad;
                string featureName = featureDependency.FeatureName;

                FeatureRequest request = new FeatureRequest(featureName, featureDependency.ForceRefresh, featureDependency.RequiredToLoad);
                // Every dependency lands in allFeaturesPending; the required flag only decides
                // whether it is also added to requiredFeaturesPending.
                allFeaturesPending.Add(request);
                
                if(isRequired)
                {
                    Log.instance.Channel(Channel, "Feature dependency requires feature={0} by screen object={1}", featureName, featureDependency.gameObject.name);
                    requiredFeaturesPending.Add(request);
                }
            }

            // Sorting by FeatureRequest.CompareTo puts required requests first, then those forcing
            // a refresh, then orders by name. This sets the order in which LoadFeatures sends
            // them.
            allFeaturesPending.Sort();
        }

        public void LoadFeatures()
        {
            // A view that names its features only by FeatureDependency components (not compiled
            // by the screen compiler) has them registered here.
            if(allFeaturesPending.Count == 0)
            {
                RegisterFeatureDependencies();
            }

            // No dependencies at all counts as loaded right away. With only optional ones,
            // OnFeaturesLoaded waits for the first callback instead.
            if(allFeaturesPending.Count == 0)
            {
                FeaturesLoaded();
            }
            else
            {
                // The array matches the pending count so each request's cancel handle has a slot.
                featureHandles = new ICancelable[allFeaturesPending.Count];

                int index = 0;
                foreach(FeatureRequest request in allFeaturesPending)
                {
                    if(allFeaturesPending.Contains(request))
                    {
                        // Each request gets its own wrapper objects, so the callbacks know which
                        // request finished without the feature framework passing it back.
                        featureHandles[index] = CasinoApp.instance.features.Request<Feature>(request.name, new FeatureSuccessCallbackWrapper(request, this).Callback, new FeatureFailureCallbackWrapper(request, this).Callback, request.refresh);
                        ++index;
                    }
                }
            }
        }

        private void RemoveAllInitializationHandlers()
        {
            foreach(ICancelable handle in featureHandles)
            {
                if(handle != null)
                {
                    handle.Cancel();
                }
            }
        }

        private bool IsFinishedLoading()
        {
            // Only required requests decide completion; optional ones still pending do not delay
            // OnFeaturesLoaded.
            return this.requiredFeaturesPending.Count < 1;
        }

        private void FeaturesLoaded()
        {
            Log.instance.Channel(Channel, "Finished loading all required features for screen");

            if(null != OnFeaturesLoaded)
            {
                OnFeaturesLoaded();
            }
        }

        private void FeaturesFailedToLoad()
        {
            Log.instance.Channel(Channel, "Failed to load required features for screen");

            if(null != OnFeaturesFailedToLoad)
            {
                OnFeaturesFailedToLoad();
            }
        }

        private abstract class CallbackWrapper
        {
            protected readonly FeatureRequest request;
            protected readonly ScreenFeatureDependencies screenFeatureDependencies;

            public CallbackWrapper(FeatureRequest request, ScreenFeatureDependencies screenFeatureDependencies)
            {
                this.request = request;
                this.screenFeatureDependencies = screenFeatureDependencies;
            }
        }

        private sealed class FeatureSuccessCallbackWrapper : CallbackWrapper
        {
            public FeatureSuccessCallbackWrapper(FeatureRequest request, ScreenFeatureDependencies screenFeatureDependencies)
                : base(request, screenFeatureDependencies)
            {
            }

            public void Callback(Feature feature)
            {
                Log.instance.Channel(Channel, "Finished loading feature={0} with success={1} for screen object={2}", request.name, true, screenFeatureDependencies.gameObject.name);

                // Removing from both lists is harmless for an optional request, which
                // requiredFeaturesPending never held.
                screenFeatureDependencies.allFeaturesPending.Remove(request);
                screenFeatureDependencies.requiredFeaturesPending.Remove(request);

                // Once nothing required is pending, every success, required or optional, raises
                // OnFeaturesLoaded again.
                if(screenFeatureDependencies.IsFinishedLoading())
                {
                    screenFeatureDependencies.FeaturesLoaded();
                }
            }
        }

        private sealed class FeatureFailureCallbackWrapper : CallbackWrapper
        {
            public FeatureFailureCallbackWrapper(FeatureRequest request, ScreenFeatureDependencies screenFeatureDependencies)
                : base(request, screenFeatureDependencies)
            {
            }

            public void Callback()
            {
                Log.instance.Channel(Channel, "Finished loading feature={0} with success={1} for screen object={2}", request.name, false, screenFeatureDependencies.gameObject.name);

                // An optional failure is removed, and counts as the last one the screen waited for
                // when nothing required is pending.
                screenFeatureDependencies.allFeaturesPending.Remove(request);

                // A required failure is final: remaining requests are canceled and both lists
                // emptied before OnFeaturesFailedToLoad is raised.
                if(screenFeatureDependencies.requiredFeaturesPending.Contains(request))
                {
                    screenFeatureDependencies.RemoveAllInitializationHandlers();
                    screenFeatureDependencies.allFeaturesPending.Clear();
                    screenFeatureDependencies.requiredFeaturesPending.Clear();
                    screenFeatureDependencies.FeaturesFailedToLoad();
                }
                else if(screenFeatureDependencies.IsFinishedLoading())
                {
                    screenFeatureDependencies.FeaturesLoaded();
                }
            }
        }

        /// <summary>
        /// Serializable so Unity can store the pending lists set on the component in a scene or
        /// prefab.
        /// </summary>
        [Serializable]
        private sealed class FeatureRequest : IComparable<FeatureRequest>
        {
            public bool refresh;
            public string name;
            public bool required;

            public FeatureRequest(string name, bool refresh, bool required)
            {
                this.name = name;
                this.refresh = refresh;
                this.required = required;
            }

            #region IComparable Methods
            /// <summary>
            /// Orders required before optional, then refresh before no refresh, then by name. For
            /// example, required-refresh "b" sorts before required-no-refresh "a", which sorts
            /// before optional-refresh "c".
            /// </summary>
            public int CompareTo(FeatureRequest other)
            {
                if (!this.required && other.required)
                {
                    return 1;
                }

                if(this.required && !other.required)
                {
                    return -1;
                }

                if(!this.refresh && other.refresh)
                {
                    return 1;
                }

                if(this.refresh && !other.refresh)
                {
                    return -1;
                }

                return string.Compare(this.name, other.name);
            }
            #endregion

            public override int GetHashCode()
            {
                // Built from the same three fields that Equals compares, so equal requests hash
                // equally.
                return this.name.GetHashCode() ^ this.refresh.GetHashCode() ^ this.required.GetHashCode();
            }

            public override bool Equals(object other)
            {
                if(!(other is FeatureRequest))
                {
                    return false;
                }

                FeatureRequest featureRequestOther = (FeatureRequest)other;
                return this.name == featureRequestOther.name && this.refresh == featureRequestOther.refresh && this.required == featureRequestOther.required;
            }
        }
    }
}
