/*
 * Runs the lobby screen: on start it shows an optional guest-only object, requests the TrialPay
 * and FTUE features, and clears the app badge number. Loaded TrialPay shows its lobby grant. A
 * loaded FTUE whose app-entry grant key is unseen chains a request for the grant amount, and a
 * successful grant opens the lobby FTUE popup. Escape asks to quit unless a popup handles it or
 * blocks it. Pending feature requests are cancelled on destroy.
 */
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Features.Ftue;
using Wellezo.Poker.Features.LobbyFtue;
using Wellezo.Poker.Features.TrialPay;
using Wellezo.Poker.SmartLobby.UI;
using Wellezo.Poker.Notifications;
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
    [Wellezo.Casino.Unity.UI.ScreenName("LobbyScreen")]
    public class LobbyScreen : CasinoScreen
    {
	    // ReSharper disable once MemberHidesStaticFromOuterClass
        public const string Name = "LobbyScreen";

		public const string LeaveGamePopupTitleKey = "lobby.leavegamepopup.title";
		public const string LeaveGamePopupButton1Key = "lobby.leavegamepopup.button.yes";
		public const string LeaveGamePopupButton2Key = "lobby.leavegamepopup.button.no";

		private const string AppEntryGrantFtueKey = "appEntryGrantPopup";
		private const string LobbyFtuePopupName = "LobbyFtuePopup";
        
        public GameObject ObjectToShowOnGuestLogin;

        /// <summary>
        /// Initialised so OnDestroy has an object to call Cancel on even if Start never ran.
        /// </summary>
        private ICancelable trialPayFeatureRequest = EmptyCancelable.Instance;
        private ICancelable ftueFeatureRequest = EmptyCancelable.Instance;

        private void Start()
        {
            if(this.ObjectToShowOnGuestLogin != null)
            {
                // Active only when the current user is a GuestUser, and hidden otherwise.
                this.ObjectToShowOnGuestLogin.SetActive(CasinoApp.instance.user is GuestUser);
            }

            this.trialPayFeatureRequest = CasinoApp.instance.features.Request<TrialPay>(TrialPayCompletedLoading, false);
            this.ftueFeatureRequest = CasinoApp.instance.features.Request<FtueFeature>(FtueLoaded, false);

            CasinoNotificationManager.instance.SetAppBadgeNumber(0);
        }

        protected override void OnDestroy()
        {
            this.trialPayFeatureRequest.Cancel();
            this.ftueFeatureRequest.Cancel();
            base.OnDestroy();
        }

        /// <summary>
        /// A player who has not had the welcome grant gets the lobby FTUE popup with its amount;
        /// once it closes, the arrows point at the lobby's cards.
        /// </summary>
        private void FtueLoaded(FtueFeature ftue)
        {
            if (!ftue.IsFtueKeySeen(AppEntryGrantFtueKey))
            {
                // Reuses ftueFeatureRequest, so OnDestroy cancels this follow-up grant request
                // rather than the finished FTUE one.
                this.ftueFeatureRequest = CasinoApp.instance.features.Request<LobbyFtueGetGrantAmount>(ShowLobbyFtue, false);
            }
        }

        private void ShowLobbyFtue(LobbyFtueGetGrantAmount grant)
        {
            if (!grant.wasGrantSuccessful)
            {
                // A failed grant shows no popup and leaves the arrows unset.
                return;
            }
            // Loaded even while a popup the game server pushed loads (the factory would drop it); it
            // waits its turn behind the popup showing.
            PopupFactory.instance.CreatePopup(LobbyFtuePopupName, popupObj =>
            {
                LobbyFtuePopup popup = popupObj.GetComponent<LobbyFtuePopup>();
                popup.SetBonusAmount(grant.grantAmount);
                // The arrows are pointed at the smart lobby container only after the popup is
                // dismissed, and both components are looked up among this screen's children at
                // that moment.
                popup.dismissed += (sender, e) => GetComponentInChildren<FtueArrowDisplayer>().SetSmartLobbyContainer(GetComponentInChildren<FillSmartLobbyScript>());
            }, true);
        }

        private void TrialPayCompletedLoading(TrialPay trialPay)
        {
            trialPay.ShowLobbyGrant();
        }

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
                // Escape goes to the popup displayer first; if a popup consumed it or a blocking
                // popup is up, no quit prompt appears.
                if (PopupManager.instance.popupDisplayer.NotifyBackButtonPressed() || PopupManager.instance.popupDisplayer.HasBlockingPopup())
                {
                    return;
                }

				PopupFactory.instance.CreateTwoButtonPopup(ExtensionMethods.ZLocalize(LeaveGamePopupTitleKey), string.Empty, ExtensionMethods.ZLocalize(LeaveGamePopupButton1Key), ExtensionMethods.ZLocalize(LeaveGamePopupButton2Key),
				popupObj =>
				{
					AssertTrue(popupObj != null, "Failed to create TwoButtonPopup", "lobby", Name, "popup");
					var popup = popupObj.GetComponent<TwoButtonPopup>();
					AssertTrue(popup != null, "No TwoButtonPopup component found on popupObj", "lobby", Name, "popup");
					// The left (yes) button quits the application; the right (no) button only
					// dismisses the popup.
					popup.leftButtonClicked += Application.Quit;
					popup.rightButtonClicked += popup.Dismiss;

				});
			}
		}
    }
}
