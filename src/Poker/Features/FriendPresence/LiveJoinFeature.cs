using System;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Zoom;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Player;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Features.FriendPresence
{
    /// <summary>
    /// Takes the player to the table a friend plays at. Once the table has loaded it checks what
    /// the player found there and tells listeners: the friend had already left (BuddyAbsent), the
    /// friend is only watching (BuddySpectating), or no seat can be taken because the table is
    /// full or the player can't afford the buy-in (SeatUnavailable). TableLiveJoinCheck reports
    /// the end of every join, joined or failed.
    /// </summary>
    [CasinoFeature(Name)]
    public class LiveJoinFeature : InstantFeature
    {
        public const string Name = "LiveJoinFeature";
        public const string Channel = "LiveJoin";

        [Flags]
        public enum SeatUnavailableReason
        {
            None = 0,
            TableFull = 1,
            InsufficientChips = 2
        }

        public enum TableJoinStatus
        {
            None,
            Joining,
            Joined,
            Failed
        }

        public delegate void BuddyHandler(string friendSnuid);
        public delegate void SeatUnavailableHandler(string friendSnuid, SeatUnavailableReason reasons);
        public delegate void TableLiveJoinCheckHandler(TableJoinStatus tableJoinStatus);

        public event BuddyHandler BuddyAbsent;
        public event BuddyHandler BuddySpectating;
        public event SeatUnavailableHandler SeatUnavailable;
        public event TableLiveJoinCheckHandler TableLiveJoinCheck;

        public TableJoinStatus tableJoinStatus { get; private set; }

        private string joiningSnuid;
        private int joiningServerId;
        private int joiningRoomId;

        /// <summary>
        /// Only ring-game servers take live joins.
        /// </summary>
        public static bool IsServerJoinable(int serverId)
        {
            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            ServerInformation server = session == null ? null : session.GetServerInformation(serverId);
            return server != null && server.serverType == ServerInformation.ServerType.Normal;
        }

        protected override void Init()
        {
            tableJoinStatus = TableJoinStatus.None;
            if (ScreenManager.IsInstanceValid())
            {
                ScreenManager.instance.onScreenLoaded += OnScreenLoaded;
            }
            base.Init();
        }

        protected override void Dispose(bool disposing)
        {
            if (ScreenManager.IsInstanceValid())
            {
                ScreenManager.instance.onScreenLoaded -= OnScreenLoaded;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Joins the friend ("snid:uid") at that server and room. False, and nothing sent, when
        /// the room is not a table of a ring-game server, when the player already sits there, or
        /// without a poker session.
        /// </summary>
        public bool JoinFriend(string friendSnuid, int serverId, int roomId)
        {
            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            if (session == null || string.IsNullOrEmpty(friendSnuid))
            {
                Log.instance.Warning("LiveJoinFeature.JoinFriend without a poker session or friend, snuid={0}", friendSnuid);
                return false;
            }

            if (roomId <= ZoomDataTransferObject.LobbyRoomId || !IsServerJoinable(serverId))
            {
                Log.instance.Warning("LiveJoinFeature.JoinFriend: server={0} room={1} is not a table that can be joined", serverId, roomId);
                return false;
            }

            if (session.IsCurrentRoom(serverId, roomId))
            {
                Log.instance.Channel(Channel, "Already at the table of snuid={0}", friendSnuid);
                return false;
            }

            joiningSnuid = friendSnuid;
            joiningServerId = serverId;
            joiningRoomId = roomId;
            tableJoinStatus = TableJoinStatus.Joining;

            Log.instance.Channel(Channel, "Joining snuid={0} at server={1} room={2}", friendSnuid, serverId, roomId);
            session.JoinSnuidAtRoom(friendSnuid, serverId, roomId, false);
            return true;
        }

        /// <summary>
        /// Joins a friend of the friend list (by zid) wherever Zoom last saw them; a friend who is
        /// not known to be at a table is reported absent.
        /// </summary>
        public bool JoinFriend(string zid)
        {
            FriendListFeature friendList = CasinoApp.instance.features.GetCached<FriendListFeature>();
            FriendContainer friend = friendList == null ? null : friendList.GetFriend(zid);
            if (friend == null || friend.baseFriendData == null)
            {
                Log.instance.Warning("LiveJoinFeature.JoinFriend: zid={0} is not a friend", zid);
                return false;
            }

            string friendSnuid = SnidUid.CreateSnidUidString(friend.baseFriendData.Snid, friend.baseFriendData.Uid);
            if (!friend.IsOnline() || friend.zoomFriendData.roomId <= ZoomDataTransferObject.LobbyRoomId)
            {
                RaiseBuddyAbsent(friendSnuid);
                return false;
            }

            return JoinFriend(friendSnuid, friend.zoomFriendData.serverId, friend.zoomFriendData.roomId);
        }

        /// <summary>
        /// The join ends with the next screen: at the friend's table it has joined, anywhere else it
        /// has failed.
        /// </summary>
        private void OnScreenLoaded(string screenName, bool loadSuccess)
        {
            if (tableJoinStatus != TableJoinStatus.Joining)
            {
                return;
            }

            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            bool joined = loadSuccess && ScreenManager.instance.AtTableScreen()
                && session != null && session.IsCurrentRoom(joiningServerId, joiningRoomId);

            tableJoinStatus = joined ? TableJoinStatus.Joined : TableJoinStatus.Failed;
            if (joined)
            {
                CheckTable();
            }

            if (TableLiveJoinCheck != null)
            {
                TableLiveJoinCheck(tableJoinStatus);
            }
        }

        private void CheckTable()
        {
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature == null || tableFeature.table == null)
            {
                return;
            }

            PokerTableModel table = tableFeature.table;
            if (!IsSeated(table, joiningSnuid))
            {
                if (IsWatchingTable(joiningSnuid))
                {
                    if (BuddySpectating != null)
                    {
                        BuddySpectating(joiningSnuid);
                    }
                }
                else
                {
                    RaiseBuddyAbsent(joiningSnuid);
                }
            }

            SeatUnavailableReason reasons = SeatUnavailableReason.None;
            if (!table.IsUserSeated() && !table.HasFreeSeat())
            {
                reasons |= SeatUnavailableReason.TableFull;
            }

            PokerUserData userData = CasinoApp.instance.user == null ? null : CasinoApp.instance.user.userData as PokerUserData;
            if (userData != null && userData.totalChips < table.minimumBuyIn)
            {
                reasons |= SeatUnavailableReason.InsufficientChips;
            }

            if (reasons != SeatUnavailableReason.None && SeatUnavailable != null)
            {
                SeatUnavailable(joiningSnuid, reasons);
            }
        }

        private static bool IsSeated(PokerTableModel table, string friendSnuid)
        {
            for (int seat = 0; seat < table.numberOfSeats; seat++)
            {
                PlayerData player = table.GetPlayerBySeat(seat);
                if (player != null && player.zid == friendSnuid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A friend not seated whom Zoom places in this very room is watching.
        /// </summary>
        private bool IsWatchingTable(string friendSnuid)
        {
            Snid snid;
            Uid uid;
            FriendListFeature friendList = CasinoApp.instance.features.GetCached<FriendListFeature>();
            if (friendList == null || !SnidUid.SnidUidFromZid(friendSnuid, out snid, out uid))
            {
                return false;
            }

            FriendContainer friend = friendList.GetFriend(snid, uid);
            return friend != null && friend.IsOnline()
                && friend.zoomFriendData.serverId == joiningServerId && friend.zoomFriendData.roomId == joiningRoomId;
        }

        private void RaiseBuddyAbsent(string friendSnuid)
        {
            if (BuddyAbsent != null)
            {
                BuddyAbsent(friendSnuid);
            }
        }
    }
}
