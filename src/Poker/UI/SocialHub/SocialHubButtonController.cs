/*
 * Places one social hub button under the configured parent when the social hub lever is on. Start
 * checks the inspector settings and the lever, then waits for the friend presence feature. When it
 * loads, RequestSocialHubButton picks a prefab using two style levers and asks the prefab pool for
 * an instance. It passes this component as the requester so that OnDestroy can drop any pending
 * request.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.FriendPresence;

namespace Wellezo.Poker.UI.SocialHub
{
    public class SocialHubButtonController: Behavior
    {
        /// <summary>
        /// Lever and prefab names are inspector settings with defaults, and Start asserts that none
        /// of them is empty.
        /// </summary>
        [SerializeField]
        private string staticButtonLever = "feature.UnifiedClient.UseBuddyBadgeIconStatic";

        [SerializeField]
        private string animatedButtonLever = "feature.UnifiedClient.UseBuddyBadgeIconAnimated";

        [SerializeField]
        private string socialHubFeatureLever= "feature.UnifiedClient.UseSocialHub";

        [SerializeField]
        private UnityEngine.Transform parent;

        [SerializeField]
        private string socialHubButtonDefaultPrefab = "ShowSocialHubButton";

        [SerializeField]
        private string socialHubButtonStaticPrefab = "ShowSocialHubButtonStatic";

        [SerializeField]
        private string socialHubButtonAnimatedPrefab = "ShowSocialHubButtonAnimated";

        private ICancelable friendPresenceFeatureRequest = EmptyCancelable.Instance;

        #region Unity
        private void Start()
        {
            AssertTrue(!string.IsNullOrEmpty(staticButtonLever), "Static button lever not assigned");
            AssertTrue(!string.IsNullOrEmpty(animatedButtonLever), "Animated button lever not assigned");
            AssertTrue(!string.IsNullOrEmpty(socialHubFeatureLever), "Social hub feature lever not assigned");
            AssertTrue(parent != null, "Parent transform not assigned");
            AssertTrue(!String.IsNullOrEmpty(socialHubButtonDefaultPrefab), "Social hub button prefab not assigned");
            AssertTrue(!String.IsNullOrEmpty(socialHubButtonStaticPrefab), "Social hub static button prefab not assigned");
            AssertTrue(!String.IsNullOrEmpty(socialHubButtonAnimatedPrefab), "Social hub animated button prefab not assigned");

            // With the lever off or missing, no feature is requested and no button is created.
            if (CasinoApp.instance.levers.Get(socialHubFeatureLever, false))
            {
                friendPresenceFeatureRequest = CasinoApp.instance.features.Request<FriendPresenceFeature>(OnFriendPresenceLoaded);
            }
        }

        private void OnDestroy()
        {
            friendPresenceFeatureRequest.Cancel();
            PrefabPoolManager.instance.RemovePrefabRequest(this);
        }
        #endregion

        /// <summary>
        /// The loaded feature is not read; its arrival only gates the button request.
        /// </summary>
        private void OnFriendPresenceLoaded(FriendPresenceFeature friendPresence)
        {
            RequestSocialHubButton();
        }

        private void RequestSocialHubButton()
        {
            // The static lever wins when both style levers are on, and the default prefab is used
            // when neither is.
            if (CasinoApp.instance.levers.Get(staticButtonLever, false))
            {
                Request(socialHubButtonStaticPrefab);
            }
            else if (CasinoApp.instance.levers.Get(animatedButtonLever, false))
            {
                Request(socialHubButtonAnimatedPrefab);
            }
            else
            {
                Request(socialHubButtonDefaultPrefab);
            }
        }

        private void Request(string prefab)
        {
            // A null instance in the callback means the load failed, and it is only logged.
            PrefabPoolManager.instance.RequestInstance(this, prefab, parent.transform, gameObject =>
            {
                if (gameObject == null)
                {
                    Log.instance.Error("method=\"Request\" msg=\"Failed to load social hub button prefab.\"");
                }
            });
        }

    }
}
