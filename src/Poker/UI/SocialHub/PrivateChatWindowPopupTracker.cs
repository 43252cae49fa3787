/*
 * Counts a "message" event for the private chat window each time the keyboard controller reports
 * an entered message, classed by the buddy's status. The status comes from data binding when one
 * is bound. Otherwise it comes from a live lookup in the cached friend presence feature, using the
 * buddyZLiveId that the chat popup's Initialize sets.
 */
using Wellezo.Casino;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.FriendPresence;

namespace Wellezo.Poker.UI.SocialHub
{
    public class PrivateChatWindowPopupTracker : Behavior, IDictionaryDataBindingUpdater
    {
        /// <summary>
        /// Set as a string by PrivateChatWindowPopup.Initialize. GetBuddyStatus uses it to look the
        /// friend up.
        /// </summary>
        [UnityEngine.HideInInspector]
        public string buddyZLiveId;

        private string buddyStatus;

        [UnityEngine.SerializeField]
        private PrivateChatKeyboardController keyboardController;

        private void Start()
        {
            AssertTrue(keyboardController != null, "social", "chat", "keyboard", "tracker");
            keyboardController.MessageEntered += TrackMessage;
        }

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            // The null default, unlike an empty string, lets TrackMessage fall back to
            // GetBuddyStatus when no status is bound.
            buddyStatus = dictionary.GetString("playerStatus", null);
        }

        private void TrackMessage(string message)
        {
            string zid = "social";
            string zsid = "chat_window";
            string zev = "message";
            string zcl = SocialHubZTrackUtil.PlayerStatus(buddyStatus ?? GetBuddyStatus());

            if (zcl == null)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(zid, null, zsid, zev);
                return;
            }

            ZTrackPhpWrapper.instance.AppendCounter(zid, null, zsid, zev, zcl);
        }

        /// <summary>
        /// Returns null if the presence feature is not cached, and "Offline" for a friend who is
        /// unknown, offline or in no matching place. Otherwise it returns the first match in this
        /// order: lobby room, tournament server, table room. So a friend in a lobby room on a
        /// tournament server reports "Lobby".
        /// </summary>
        public string GetBuddyStatus()
        {
            FriendPresenceFeature feature = CasinoApp.instance.features.GetCached<FriendPresenceFeature>("FriendPresenceFeature");

            if (feature == null)
            {
                return null;
            }

            FriendContainer friend = feature.GetFriend(buddyZLiveId);
            if (friend == null || friend.zoomFriendData == null)
            {
                return "Offline";
            }
            if (!friend.IsOnline())
            {
                return "Offline";
            }

            int roomId = friend.zoomFriendData.roomId, serverId = friend.zoomFriendData.serverId;

            if (feature.IsLobby(roomId))
                return "Lobby";

            if (feature.IsServerTypeTournament(serverId))
                return "Tournament";

            if (feature.IsAtTable(roomId))
                return "Table";

            return "Offline";
        }
    }
}
