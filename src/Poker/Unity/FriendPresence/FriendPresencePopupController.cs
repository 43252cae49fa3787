/*
 * Shows the friend presence popup and turns on its no-friends label when the friend presence
 * feature fails to load or reports no poker friends. Start hides the label and starts an
 * asynchronous feature request. The request handle is kept so that OnDestroy can cancel it, which
 * stops the callbacks from touching a destroyed popup. Closing the popup dismisses it first and
 * then records a social tracking counter. The counter is tagged as table, lobby or neither,
 * depending on the active session's room.
 */
using System;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.PrivateChat;
using Wellezo.Poker.Features.FriendPresence;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Social.Feature;
using Wellezo.Poker.Smartfox;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Smartfox;

namespace Wellezo.Poker.Unity.FriendPresence
{
    public class FriendPresencePopupController : Popup
    {
		private const string ZtrackCounterSocial = "social";
		private const string ZtrackKingdomFriendList = "friend_list";
		private const string ZtrackGenusClose = "close";
		private const string ZtrackPhylumTable = "table";
		private const string ZtrackPhylumLobby = "lobby";
		/// <summary>
		/// A null friend list, or one with fewer entries than this, counts as having no poker
		/// friends. With the value 1, an empty list shows the label.
		/// </summary>
		private const int MinNumberOfFriends = 1;
		public UILabel noFriendsLabel;
        /// <summary>
        /// Starts as the shared empty cancelable, so OnDestroy can call Cancel even if Start never
        /// issued a request.
        /// </summary>
        private ICancelable friendFeatureRequest = EmptyCancelable.Instance;

        public override void Start()
        {
            base.Start();

            Behavior.AssertTrue(null != noFriendsLabel, "No friends label not attached to FriendPresencePopupController in FriendsPresencePopup");
            noFriendsLabel.enabled = false;

            // The success and failure callbacks both touch noFriendsLabel, which is why the assert
            // and the hide come before the request.
            friendFeatureRequest = CasinoApp.instance.features.Request<FriendPresenceFeature>(FriendPresenceFeatureInitialized, FriendPresenceFeatureFailed);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Make sure to cancel the feature request.
            friendFeatureRequest.Cancel();
        }

        private void FriendPresenceFeatureInitialized(FriendPresenceFeature friendPresenceFeature)
        {
            // Check to see if this user has any poker friends.
            if (friendPresenceFeature.GetPokerFriendList() == null || friendPresenceFeature.GetPokerFriendList().Count < MinNumberOfFriends)
            {
                noFriendsLabel.enabled = true;
                return;
            }
        }

        /// <summary>
        /// Any load failure is shown the same way as an empty friend list.
        /// </summary>
        private void FriendPresenceFeatureFailed()
        {
            // There was a failure while trying to load the Friend Presence Feature so lets just notify the
            // player that they don't have any friends online.
            noFriendsLabel.enabled = true;
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        public void OnClose()
        {
            Dismiss();
            // Tracking reads the current session and the cached feature at close time, not the
            // state when the popup opened.
            CreateZTrackCall();
        }
		
		private void CreateZTrackCall()
		{
			// Stays empty when there is no poker session, when the feature is not cached, or when
			// the room is neither a table nor the lobby.
			string phylum = string.Empty;
			var session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
			var friendPresenceFeature = CasinoApp.instance.features.GetCached<FriendPresenceFeature>("FriendPresenceFeature");
			
			if (session != null && friendPresenceFeature != null)
			{
				if (friendPresenceFeature.IsAtTable(session.roomId))
				{
					phylum = ZtrackPhylumTable;
				}
				else if (friendPresenceFeature.IsLobby(session.roomId))
				{
					phylum = ZtrackPhylumLobby;
				}
			}
			
			ZTrackPhpWrapper.instance.AppendCounter(ZtrackCounterSocial, kingdom: ZtrackKingdomFriendList, phylum: phylum, genus: ZtrackGenusClose );
		}
    }
}
