using System.Collections.Generic;
using System.Linq;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.Zoom.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Zoom;
using Wellezo.Poker.Features.Zoom;
using Wellezo.Poker.Smartfox;

namespace Wellezo.Poker.Features.FriendPresence
{
    /// <summary>
    /// Where the player's friends are: it keeps each friend's last Zoom update on the friend list
    /// and tells listeners of every update (ZoomResponseReceived) and of every invitation to join
    /// a friend (InvitationReceived). It answers whether a room is the lobby, a table or the
    /// player's own room, and whether a server runs tournaments. What the friends list may show
    /// and whether joining friends is allowed come from the lever dictionary named ConfigLever
    /// ("FP_Show", "FP_Join"); without it both are on.
    /// </summary>
    [CasinoFeature(Name)]
    public class FriendPresenceFeature : InstantFeature
    {
        public const string Name = "FriendPresenceFeature";
        public const string Channel = "FriendPresence";
        public const string ConfigLever = "feature.UnifiedClient.FriendPresence";

        public delegate void ZoomResponseHandler(ZoomDataTransferObject zoomData);

        public event ZoomResponseHandler ZoomResponseReceived;

        public event ZoomResponseHandler InvitationReceived;

        /// <summary>
        /// When a banner was last shown for a friend (epoch seconds), by "snid:uid".
        /// </summary>
        public Dictionary<string, double> buddyBannerTimestamps = new Dictionary<string, double>();

        /// <summary>
        /// When the last friend banner of any friend was shown (epoch seconds).
        /// </summary>
        public double timeBetweenBuddyBanners;

        private FriendPresenceData presenceData = new FriendPresenceData();
        private ZoomSession zoomSession;
        private ICancelable friendListRequest = EmptyCancelable.Instance;
        private ICancelable zoomRequest = EmptyCancelable.Instance;

        /// <summary>
        /// Ready once the friend list has loaded; Zoom, whose connection names the friends, is
        /// requested then and listened to as soon as it connects.
        /// </summary>
        protected override void Init()
        {
            CheckableDictionary config = CasinoApp.instance.levers.Get<CheckableDictionary>(ConfigLever, null);
            presenceData = config == null ? new FriendPresenceData() : new FriendPresenceData(config);

            friendListRequest = CasinoApp.instance.features.Request<FriendListFeature>(friendList =>
            {
                zoomRequest = CasinoApp.instance.features.Request<PokerZoomFeature>(OnZoomFeatureLoaded,
                    () => Log.instance.Warning("FriendPresenceFeature: Zoom is not available, friends will show offline"));
                FinishInitialization(true);
            }, () => FinishInitialization(false));
        }

        protected override void Dispose(bool disposing)
        {
            friendListRequest.Cancel();
            zoomRequest.Cancel();
            StopListening();
            ZoomResponseReceived = null;
            InvitationReceived = null;
            base.Dispose(disposing);
        }

        public bool ShowFriendList()
        {
            return presenceData.showFriendsListLever;
        }

        public bool CanJoinFriend()
        {
            return presenceData.allowFriendJoinLever;
        }

        public bool IsLobby(int roomId)
        {
            return roomId == ZoomDataTransferObject.LobbyRoomId;
        }

        /// <summary>
        /// Any room past the lobby is a table; a friend offline has no room.
        /// </summary>
        public bool IsAtTable(int roomId)
        {
            return roomId > ZoomDataTransferObject.LobbyRoomId;
        }

        /// <summary>
        /// True when the room is the one the player sits in now.
        /// </summary>
        public bool IsSameRoom(int roomId, int serverId)
        {
            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            return session != null && session.IsCurrentRoom(serverId, roomId);
        }

        public bool IsServerTypeTournament(int serverId)
        {
            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            ServerInformation server = session == null ? null : session.GetServerInformation(serverId);
            return server != null && server.serverType != ServerInformation.ServerType.Normal;
        }

        public FriendContainer GetFriend(Snid snid, Uid uid)
        {
            FriendListFeature friendList = CasinoApp.instance.features.GetCached<FriendListFeature>();
            return friendList == null ? null : friendList.GetFriend(snid, uid);
        }

        /// <summary>
        /// By zid.
        /// </summary>
        public FriendContainer GetFriend(string zid)
        {
            FriendListFeature friendList = CasinoApp.instance.features.GetCached<FriendListFeature>();
            return friendList == null ? null : friendList.GetFriend(zid);
        }

        /// <summary>
        /// The friends who play poker; null until the friend list has loaded.
        /// </summary>
        public IList<FriendContainer> GetPokerFriendList()
        {
            FriendListFeature friendList = CasinoApp.instance.features.GetCached<FriendListFeature>();
            return friendList == null ? null : friendList.friendsWithPokerData;
        }

        /// <summary>
        /// Friends online first (at a table, then in the lobby), then those offline, each group by
        /// first name.
        /// </summary>
        public IEnumerable<FriendContainer> SortPokerFriends()
        {
            IList<FriendContainer> friends = GetPokerFriendList();
            if (friends == null)
            {
                return new List<FriendContainer>();
            }

            return friends
                .Where(friend => friend != null)
                .OrderBy(friend => PresenceOrder(friend))
                .ThenBy(friend => friend.baseFriendData == null ? string.Empty : friend.baseFriendData.firstName, System.StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private int PresenceOrder(FriendContainer friend)
        {
            if (!friend.IsOnline())
            {
                return 2;
            }
            return IsAtTable(friend.zoomFriendData.roomId) ? 0 : 1;
        }

        private void OnZoomFeatureLoaded(PokerZoomFeature zoomFeature)
        {
            StopListening();
            zoomSession = zoomFeature.zoomSession;
            if (zoomSession == null)
            {
                Log.instance.Warning("FriendPresenceFeature: Zoom has no session to listen to");
                return;
            }

            zoomSession.AddResponseHandler(FriendUpdate.Command, OnFriendUpdate);
            zoomSession.AddResponseHandler(FriendInvite.Command, OnFriendInvite);
        }

        private void StopListening()
        {
            if (zoomSession != null)
            {
                zoomSession.RemoveResponseHandler(FriendUpdate.Command, OnFriendUpdate);
                zoomSession.RemoveResponseHandler(FriendInvite.Command, OnFriendInvite);
                zoomSession = null;
            }
        }

        /// <summary>
        /// Listeners are told before the friend's data is replaced, so they can compare the update
        /// with what was known; a friend heard of for the first time gets the update at once.
        /// </summary>
        private void OnFriendUpdate(string commandKey, IZoomPacket packet)
        {
            FriendUpdate update = packet as FriendUpdate;
            FriendContainer friend = update == null ? null : FindFriend(update.snUid);
            if (friend == null)
            {
                return;
            }

            ZoomDataTransferObject zoomData = new ZoomDataTransferObject(update, IsSameRoom(update.roomId, update.serverId), friend.zoomFriendData);
            if (friend.zoomFriendData == null)
            {
                friend.zoomFriendData = zoomData;
            }

            Log.instance.Channel(Channel, "Friend update {0}", zoomData);
            if (ZoomResponseReceived != null)
            {
                ZoomResponseReceived(zoomData);
            }
            friend.zoomFriendData = zoomData;
        }

        private void OnFriendInvite(string commandKey, IZoomPacket packet)
        {
            FriendInvite invite = packet as FriendInvite;
            FriendContainer friend = invite == null ? null : FindFriend(invite.snUid);
            if (friend == null)
            {
                return;
            }

            ZoomDataTransferObject zoomData = new ZoomDataTransferObject(invite, IsSameRoom(invite.roomId, invite.serverId), friend.zoomFriendData);
            Log.instance.Channel(Channel, "Friend invitation {0}", zoomData);
            if (InvitationReceived != null)
            {
                InvitationReceived(zoomData);
            }
        }

        private FriendContainer FindFriend(string snUid)
        {
            Snid snid;
            Uid uid;
            if (string.IsNullOrEmpty(snUid) || !SnidUid.SnidUidFromZid(snUid, out snid, out uid))
            {
                Log.instance.Warning("FriendPresenceFeature got a Zoom message for an unreadable snUid={0}", snUid);
                return null;
            }
            return GetFriend(snid, uid);
        }
    }
}
