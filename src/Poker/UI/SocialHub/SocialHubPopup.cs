/*
 * Hosts one swappable content prefab inside the social hub popup. ReplaceCurrentContent recycles
 * the current content and asks the prefab pool for a new instance under contentContainer, keeping
 * only the instance from the latest load. ClearCurrentContent returns that instance to the pool.
 * Closing sends the close counter to the content's own tracker when it has one, then dismisses the
 * popup.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.UI.SocialHub
{
    public class SocialHubPopup : Popup
    {
        private const string PrefabName = "SocialHubPopup";


        [SerializeField]
        private GameObject contentContainer;

        [SerializeField]
        private SocialHubTracker tracker;

        private GameObject loadedContentInstance;

        #region Unity
        public void Awake()
        {
            AssertTrue(contentContainer != null, "SocialHubPopup contentContainer is not set");
            AssertTrue(tracker != null, "SocialHubPopup tracker is not set");
        }

        /// <summary>
        /// Content is recycled and pending pool requests for this popup are removed before the base
        /// teardown runs.
        /// </summary>
        public override void OnDestroy()
        {
            ClearCurrentContent();

            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            }

            base.OnDestroy();
        }
        #endregion

        #region Display / Dismiss event handlers

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }
        #endregion

        #region Subview management
        public void ReplaceCurrentContent(string newContentPrefabName)
        {
            // A null or empty name is logged and ignored, leaving the current content in place.
            if (string.IsNullOrEmpty(newContentPrefabName))
            {
                Log.instance.Error("ReplaceCurrentContent, null or empty prefabName");
                return;
            }

            ClearCurrentContent();

            PrefabPoolManager.instance.RequestInstance(this, newContentPrefabName,
                                                       contentContainer.transform,
                                                       (prefab) =>
                                                       {
                                                           if (prefab == null)
                                                           {
                                                               Log.instance.Error("Failed to instantiate prefab with name=\"{0}\"", newContentPrefabName);
                                                               return;
                                                           }

                                                           // Clearing again here recycles any content that
                                                           // another call installed while this load was
                                                           // pending, so the field holds only one instance.
                                                           ClearCurrentContent();
                                                           loadedContentInstance = prefab;
                                                       });
        }

        public void ClearCurrentContent()
        {
            if (loadedContentInstance != null)
            {
                // During teardown the pool may already be gone, and the reference is dropped
                // either way.
                if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
                {
                    BehaviorSingleton<PrefabPoolManager>.instance.Recycle(loadedContentInstance);
                }
                loadedContentInstance = null;
            }
        }

        public void CloseButtonPressed()
        {
            // If the loaded content has a SocialHubTracker, it takes precedence over the popup's
            // own tracker.
            SocialHubTracker tracker = this.tracker;
            if (loadedContentInstance != null)
            {
                tracker = loadedContentInstance.GetComponent<SocialHubTracker>() ?? tracker;
            }

            if (tracker != null)
            {
                tracker.CloseButtonPressed();
            }

            Dismiss();
        }
        #endregion
    }
}
