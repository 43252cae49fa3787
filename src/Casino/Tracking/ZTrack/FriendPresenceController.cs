using System.Collections.Generic;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Zoom;
using Wellezo.Poker.Features.FriendPresence;
using Wellezo.Poker.StatTracking;

namespace Wellezo.Casino.Tracking.ZTrack
{
    /// <summary>
    /// Base of the friends buttons: it keeps count of the friends online (numOfBuddiesOnline),
    /// counting again whenever Zoom reports a friend moving, and lets the subclass show it
    /// (UpdateOnlineBuddies). It also reports the button's views and clicks.
    /// </summary>
    public abstract class FriendPresenceController : Behavior
    {
        public const string ZtrackGenusClick = "click";
        public const string ZtrackGenusView = "view";

        protected const string ZtrackCounterSocial = "social";
        protected const string ZtrackKingdomFriendList = "friend_list";
        protected const string ZtrackKingdomSocialHub = "social_hub";

        /// <summary>
        /// Badge counts above this show as this number with a "+".
        /// </summary>
        public const int MaximumBadgeCount = 99;

        protected int numOfBuddiesOnline { get; private set; }

        private ICancelable friendPresenceRequest = EmptyCancelable.Instance;

        protected abstract void UpdateOnlineBuddies();

        protected virtual void Start()
        {
            friendPresenceRequest = CasinoApp.instance.features.Request<FriendPresenceFeature>(OnFriendPresenceLoaded,
                () => Singleton<Log>.instance.Warning("{0}: the friend presence feature failed to load", name));
        }

        protected virtual void OnDestroy()
        {
            friendPresenceRequest.Cancel();
            FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetCached<FriendPresenceFeature>();
            if (friendPresence != null)
            {
                friendPresence.ZoomResponseReceived -= OnZoomResponseReceived;
            }
        }

        /// <summary>
        /// "99+" past MaximumBadgeCount.
        /// </summary>
        protected string GetLocalizedBadgeCount(int count)
        {
            return count > MaximumBadgeCount
                ? "friendPresence.badgeCountMax".ZLocalize(MaximumBadgeCount)
                : count.ToString();
        }

        /// <summary>
        /// Reports the friends button: on the social hub or the plain friends list, where the
        /// player is, what happened (genus) and a value such as the notifications shown.
        /// </summary>
        protected void CreateZTrackCall(bool isSocialHub, string genus, string value)
        {
            string location = ZTrackUtil.CurrentLocation();
            string kingdom = isSocialHub ? ZtrackKingdomSocialHub : ZtrackKingdomFriendList;
            if (location == null)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(ZtrackCounterSocial, value, kingdom, location, null, numOfBuddiesOnline, genus);
                return;
            }

            ZTrackPhpWrapper.instance.AppendCounter(ZtrackCounterSocial, value, kingdom, location, null, numOfBuddiesOnline, genus);
        }

        private void OnFriendPresenceLoaded(FriendPresenceFeature friendPresence)
        {
            friendPresence.ZoomResponseReceived -= OnZoomResponseReceived;
            friendPresence.ZoomResponseReceived += OnZoomResponseReceived;
            CountOnlineBuddies(friendPresence);
        }

        private void OnZoomResponseReceived(ZoomDataTransferObject zoomData)
        {
            // The friend's entry still holds the previous update, so this one is counted in its
            // place.
            FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetCached<FriendPresenceFeature>();
            if (friendPresence != null)
            {
                CountOnlineBuddies(friendPresence, zoomData);
            }
        }

        private void CountOnlineBuddies(FriendPresenceFeature friendPresence, ZoomDataTransferObject latest = null)
        {
            int online = 0;
            IList<FriendContainer> friends = friendPresence.GetPokerFriendList();
            if (friends != null)
            {
                foreach (FriendContainer friend in friends)
                {
                    if (friend == null)
                    {
                        continue;
                    }

                    bool isLatest = latest != null && friend.baseFriendData != null
                        && Wellezo.Casino.Auth.SnidUid.CreateSnidUidString(friend.baseFriendData.Snid, friend.baseFriendData.Uid) == latest.snUid;
                    if (isLatest ? latest.isOnline : friend.IsOnline())
                    {
                        online++;
                    }
                }
            }

            numOfBuddiesOnline = online;
            UpdateOnlineBuddies();
        }
    }
}
