/*
 * Shows a social invite button that opens an invite popup, or a reward popup when the
 * IncentivizedInvites feature reports pending rewards. Start requests the feature only if its
 * lever is on. The load callback then reveals the button and picks a state, and the state decides
 * which press handler is attached. A LoadingSpinner on the button marks a pending load, and
 * presses are ignored while it runs. Dismissing the reward popup through a button requests the
 * feature again, and the new result sets the state afresh.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.UI;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Features.IncentivizedInvites;

namespace Wellezo.Poker.UI.IncentivizedInvite
{
    public class IncentivizedInviteButton : Behavior
    {
        //ZTrack
        private const string ZtrackKingdomInvite = "facebook_invite";
        private const string ZtrackKingdomInviteClaim = "facebook_invite_claim";
        private const string ZtrackPhylumSocial = "social";
        private const string ZtrackPhylumBuddy = "buddy";

        //Levers
        private const string IncentivizedInvitesEnabledLever = "feature.UnifiedClient.IncentivizedInvites";

        //Prefab names
        private const string InvitePopupPrefabName = "IncentivizedInvitePopup";
        private const string RewardPopupPrefabName = "IncentivizedInviteRewardPopup";

        [SerializeField]
        [RequireField]
        private GameObject canInviteGameObjects;
        [SerializeField]
        [RequireField]
        private GameObject acceptGameObjects;
        [SerializeField]
        [RequireField]
        private ButtonPressedEventHandler buttonFsmDriver;
        [SerializeField]
        [RequireField]
        private GameObject buttonGameObject;

        /// <summary>
        /// CanInvite shows the invite objects and opens the invite popup on press; AcceptPending
        /// shows the accept objects and opens the reward popup.
        /// </summary>
        private enum State
        {
            CanInvite,
            AcceptPending
        }

        /// <summary>
        /// Kept so OnDestroy can unhook its dismissed event if this button is destroyed first.
        /// </summary>
        private Popup rewardPopup;
        private LoadingSpinner loadingSpinner;

        private ICancelable incentivizedInvitesFeatureRequest = EmptyCancelable.Instance;

        private void Start()
        {
            loadingSpinner = new LoadingSpinner(buttonGameObject);

            // With the lever off, the method returns before any request, so the button's active
            // state is left as the scene set it.
            bool incentivizedInvitesEnabled = CasinoApp.instance.levers.Get<bool>(IncentivizedInvitesEnabledLever, false);
            if (!incentivizedInvitesEnabled)
            {
                return;
            }

            incentivizedInvitesFeatureRequest = CasinoApp.instance.features.Request<IncentivizedInvites>(
                OnIncentivizedInvitesLoaded, OnIncentivizedInvitesFailed, false);
        }

        private void OnDestroy()
        {
            // Removing a handler that was never added does nothing in C#, so both can be removed
            // whatever the current state.
            buttonFsmDriver.onPreciseUpPressed -= OnInviteButtonPreciseUpPressed;
            buttonFsmDriver.onPreciseUpPressed -= OnAcceptButtonPreciseUpPressed;
            incentivizedInvitesFeatureRequest.Cancel();

            if (rewardPopup != null)
            {
                rewardPopup.dismissed -= OnRewardPopupDismissed;
            }

            if (loadingSpinner != null)
            {
                loadingSpinner.Dispose();
                loadingSpinner = null;
            }
        }

        private void OnIncentivizedInvitesLoaded(IncentivizedInvites invitesFeature)
        {
            loadingSpinner.Stop();

            // The error is only logged; setup goes on and the button still appears.
            if (!FacebookUtility.SDK.IsLoggedIn())
            {
                Singleton<Log>.instance.Error("OnIncentivizedInvitesLoaded, Facebook IsLoggedIn is false");
            }
  
            buttonGameObject.SetActive(true);

            // Any pending reward puts the button in accept mode; an empty reward list means invite
            // mode.
            SetupForState(invitesFeature.rewards.Count > 0 ? State.AcceptPending : State.CanInvite);
        }

        private void OnIncentivizedInvitesFailed()
        {
            loadingSpinner.Stop();
        }

        private void SetupForState(State state)
        {
            //Clear events from prior states.
            buttonFsmDriver.onPreciseUpPressed -= OnInviteButtonPreciseUpPressed;
            buttonFsmDriver.onPreciseUpPressed -= OnAcceptButtonPreciseUpPressed;

            // Both handlers were removed just above, so after the switch exactly one is attached
            // and repeated calls never stack them.
            switch (state)
            {
                case State.CanInvite:
                    buttonFsmDriver.onPreciseUpPressed += OnInviteButtonPreciseUpPressed;
                    canInviteGameObjects.SetActive(true);
                    acceptGameObjects.SetActive(false);
                    break;
                case State.AcceptPending:
                    buttonFsmDriver.onPreciseUpPressed += OnAcceptButtonPreciseUpPressed;
                    acceptGameObjects.SetActive(true);
                    canInviteGameObjects.SetActive(false);
                    break;
            }
        }

        private void OnInviteButtonPreciseUpPressed()
        {
            // A running spinner means a popup or a feature load is pending, so the press is
            // dropped.
            if (loadingSpinner.GetIsStarted())
            {
                return;
            }

            CasinoFeatureRegistry features = CasinoApp.instance.features;
            // The lever name doubles as the cache key here; without a cached feature, the popup is
            // not shown.
            IncentivizedInvites feature = features.GetCached<IncentivizedInvites>(IncentivizedInvitesEnabledLever);
            if (feature == null)
            {
                Singleton<Wellezo.Casino.Log>.instance.Error(
                    "Not showing invitePopup because feature=\"{0}\" is null",
                    IncentivizedInvitesEnabledLever);
                return;
            }

            loadingSpinner.Start();
            Singleton<PopupFactory>.instance.CreatePopup(
                InvitePopupPrefabName, OnInvitePopupCreated, false);

            FireZtrackReport(ZtrackKingdomInvite);
        }

        private void OnInvitePopupCreated(GameObject popupGameObject)
        {
            // Stopped before any check, so the spinner clears even when the popup fails to load.
            loadingSpinner.Stop();
            if (popupGameObject == null)
            {
                Singleton<Wellezo.Casino.Log>.instance.Error("Failed to load instance of popup from prefab=\"{0}\"", InvitePopupPrefabName);
                return;
            }

            Popup popup = popupGameObject.GetComponent<Popup>();
            if (popup == null)
            {
                Singleton<Wellezo.Casino.Log>.instance.Error("Failed to find popup component on prefab=\"{0}\"", InvitePopupPrefabName);
                return;
            }

            // If the button was hidden while the popup loaded, the popup is closed straight away.
            if (!gameObject.activeInHierarchy)
            {
                Singleton<Wellezo.Casino.Log>.instance.Warning("Canceling invite popup since button has been disabled.");
                popup.Dismiss();
                return;
            }

            popup.SetZTrackPhylum(ZtrackPhylumSocial);
        }

        private void OnAcceptButtonPreciseUpPressed()
        {
            if (loadingSpinner.GetIsStarted())
            {
                return;
            }

            ShowAcceptPopup();

            FireZtrackReport(ZtrackKingdomInviteClaim);
        }

        private void ShowAcceptPopup()
        {
            //Show popup
            string prefabName = RewardPopupPrefabName;
            // Runs when the reward prefab finishes loading; the popup is dismissed instead of kept
            // if the button went inactive in the meantime.
            PopupFactory.PopupLoadedHandler callback = delegate(GameObject popup)
            {
                if (popup == null)
                {
                    Singleton<Wellezo.Casino.Log>.instance.Error("Failed to load popup name=\"{0}\"", RewardPopupPrefabName);
                    return;
                }
                IncentivizedInviteRewardPopup controller = popup.GetComponent<IncentivizedInviteRewardPopup>();
                if (controller == null)
                {
                    Singleton<Wellezo.Casino.Log>.instance.Error("Missing IncentivizedInvitePopup behavior on prefab=\"{0}\"", RewardPopupPrefabName);
                    return;
                }
                if (!gameObject.activeInHierarchy)
                {
                    Singleton<Wellezo.Casino.Log>.instance.Warning("Canceling reward popup since button has been disabled.");
                    controller.Dismiss();
                    return;
                }
                controller.SetZTrackPhylum(ZtrackPhylumSocial);
                // Stored and subscribed only after every check passes, so OnDestroy and
                // OnRewardPopupDismissed only ever deal with a popup that stayed open.
                rewardPopup = controller;
                rewardPopup.dismissed += OnRewardPopupDismissed;
            };
            Singleton<PopupFactory>.instance.CreatePopup(
                prefabName, callback, false);
        }

        private void OnRewardPopupDismissed(Popup sender, PopupDismissedEventArgs e)
        {
            // Unsubscribing from the sender means each popup reports its dismissal once.
            sender.dismissed -= OnRewardPopupDismissed;
            // A dismissal through a button differs from the empty instance. In that case the
            // spinner starts and the feature is requested again (with true here, false in Start),
            // so OnIncentivizedInvitesLoaded can switch the state. Closing without a button
            // changes nothing.
            if (e.buttonClicked != PopupDismissedEventArgs.EmptyInstance.buttonClicked)
            {
                loadingSpinner.Start();
                incentivizedInvitesFeatureRequest = CasinoApp.instance.features.Request<IncentivizedInvites>(
                    OnIncentivizedInvitesLoaded, OnIncentivizedInvitesFailed, true);
            }
        }

        private void FireZtrackReport(string kingdom)
        {
            // Every click report uses the social counter and the buddy phylum; only the kingdom
            // differs between invite and claim.
            new ZTrackReport()
                .Counter(ZTrackConst.Counter.social)
                .Kingdom(kingdom)
                .Phylum(ZtrackPhylumBuddy)
                .Genus(ZTrackConst.Genus.click)
                .Report();
        }

    }
}
