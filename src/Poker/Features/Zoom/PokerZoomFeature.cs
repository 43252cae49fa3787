/*
 * Sends this client's presence to a Zoom session and keeps it up to date as Smartfox sessions
 * change. SendConnectionRequest checks for the friend list feature, a connected zoom session, user
 * data, a poker Smartfox session and the AppId lever; any missing piece logs and returns without
 * sending. It then sends a connect packet with user, game, server, room and friend ids, and
 * subscribes OnNewSmartfoxConnection. From then on, each new active session calls
 * SendUpdatePacket, which sends server, room and, away from the lobby, blind stakes.
 * ShouldSendZoomPacket gates those updates, and Dispose removes the subscription.
 */
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Platform.Zoom;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Zoom;
using Wellezo.Poker.FeatureFramework;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Features.Zoom
{
    [PokerFeature("Zoom")]
    public class PokerZoomFeature : Wellezo.Casino.Zoom.ZoomFeature
    {
        public const string Channel = "PokerZoomFeature";
        private const string AppIdKey = "AppId";

        /// <summary>
        /// The handler is removed before base disposal, so the Smartfox manager stops calling
        /// SendUpdatePacket on this feature once it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            SmartfoxConnectionManager.instance.newActiveSession -= OnNewSmartfoxConnection;
            base.Dispose(disposing);
        }

        protected override void SendConnectionRequest()
        {
            Log.instance.Channel("PokerZoomFeature", "Sending zoom connection request");

            FriendListFeature friendFeature = CasinoApp.instance.features.GetCached<FriendListFeature>();
            if (friendFeature == null)
            {
                Log.instance.Error("{0}.SendConnectionRequest encountered invalid {1}, cannot send request", Channel, typeof(FriendListFeature).Name);
                return;
            }

            if (zoomSession == null || !zoomSession.isConnected)
            {
                Log.instance.Channel(Channel, "Canceling zoom connection request, zoom session not connected");
                return;
            }
            
            ConnectPacket packet = new ConnectPacket();

            User myCurrentUser = CasinoApp.instance.user;

            // The "as" cast gives null when the active session is not a PokerSession, which
            // cancels the request below.
            Poker.Smartfox.PokerSession currentSession = SmartfoxConnectionManager.instance.activeSession as Poker.Smartfox.PokerSession;

            if (myCurrentUser == null || myCurrentUser.userData == null || currentSession == null)
            {
                Log.instance.Channel(Channel, "Cancelling zoom connnection request, user data invalid");
                return;
            }
            //the game app id
            string appId = CasinoApp.instance.levers.Get(AppIdKey, (string)null);
            if (string.IsNullOrEmpty(appId))
            {
                Log.instance.Error("PokerZoomFeature.SendConnectionRequest encountered invalid app id from lever={0}, aborting", AppIdKey);
                return;
            }

            //zoom packet info
            packet.zid = myCurrentUser.zid;
            packet.gameId = appId;
            // The hash and timestamp are inherited from the base ZoomFeature, not set in this
            // class.
            packet.zoomHash = hash;
            packet.zoomTimestamp = timestamp;
            packet.name = myCurrentUser.userData.fullName;
            packet.image = myCurrentUser.userData.picture;

            packet.smartfoxServerId = currentSession.currentServerId.ToString();
            packet.smartfoxRoomId = currentSession.roomId.ToString();

            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature != null && tableFeature.table != null && tableFeature.table.config != null)
            {
                // For a Jump table the room id is replaced with "1", the id that SendUpdatePacket
                // and ShouldSendZoomPacket treat as the lobby.
                if (tableFeature.table.config.gameType == TableConfiguration.GameType.Jump)
                {
                    Log.instance.Channel(Channel, "Detected game type is jump, setting lobby id as smartfox room id");
                    packet.smartfoxRoomId = 1.ToString();
                }
            }

            //friends
            var friendZids = friendFeature.friendZids;
            System.Collections.Generic.List<string> friends  = new System.Collections.Generic.List<string>();

            // Each friend becomes one "snid:uid" string, in friendZids order. Zids with no
            // container or no base data are skipped without logging.
            foreach (var zid in friendZids)
            {
                FriendContainer friend = friendFeature.GetFriend(zid);
                if (friend != null)
                {
                    BaseFriendListData friendData = friend.baseFriendData;
                    if (friendData != null)
                    {
                        Snid snid = friendData.Snid;
                        // When this user signed in as SecureGuest, friends listed under GuestLogin
                        // are reported with the SecureGuest snid instead.
                        if (myCurrentUser.userData.snid.snid == (int)SNID.SecureGuest && snid.snid == (int)SNID.GuestLogin)
                        {
                            snid = new Snid(SNID.SecureGuest);
                        }

                        friends.Add(string.Format("{0}:{1}", snid.ToString(), friendData.Uid));
                    }
                }
            }

            packet.friends = friends.ToArray();

            // Removing before adding keeps exactly one subscription across repeated connection
            // requests, since removing a handler that is not attached does nothing in C#.
            SmartfoxConnectionManager.instance.newActiveSession -= OnNewSmartfoxConnection;
            SmartfoxConnectionManager.instance.newActiveSession += OnNewSmartfoxConnection;

            zoomSession.SendMessage(packet);
        }

        /// <summary>
        /// Builds an Update packet; it is also called from OnNewSmartfoxConnection. Nothing is sent
        /// if user data or a poker session is missing, or if ShouldSendZoomPacket returns false.
        /// </summary>
        public void SendUpdatePacket()
        {
            Update packet = new Update();
            User user = CasinoApp.instance.user;
            Poker.Smartfox.PokerSession currentSession = SmartfoxConnectionManager.instance.activeSession as Poker.Smartfox.PokerSession;
            if (user == null || user.userData == null || currentSession == null || !ShouldSendZoomPacket())
            {
                Log.instance.Channel(Channel, "Not sending zoom update packet");
                return;
            }
            packet.zid = user.zid;
            packet.smartfoxServerId = currentSession.currentServerId.ToString();
            packet.smartfoxRoomId = currentSession.roomId.ToString();

            // stakes
            bool isLobby = (currentSession.roomId == 1);
            if (!isLobby)
            {
                PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
                if (tableFeature != null && tableFeature.table != null)
                {
                    TableConfiguration tableConfig = tableFeature.table.config;
                    if (tableConfig != null)
                    {
                        packet.stakes = string.Format("{0}/{1}", tableConfig.smallBlind, tableConfig.bigBlind);
                    }
                }
            }

            Log.instance.Channel(Channel, "Sending zoom update packet");

            zoomSession.SendMessage(packet);
        }

        /// <summary>
        /// The old session is not used. A null new session sends nothing.
        /// </summary>
        private void OnNewSmartfoxConnection(SmartfoxSession oldSession, SmartfoxSession newSession)
        {
            if (newSession == null)
            {
                return;
            }

            SendUpdatePacket();
        }

        /// <summary>
        /// Returns true in the lobby (room 1) regardless of table state. Outside the lobby, it
        /// returns false at a Jump table, true at any other configured table, and false when no
        /// table configuration exists.
        /// </summary>
        private bool ShouldSendZoomPacket()
        {
            Poker.Smartfox.PokerSession currentSession = SmartfoxConnectionManager.instance.activeSession as Poker.Smartfox.PokerSession;
            if (currentSession != null)
            {
                bool session = (currentSession.roomId == 1);
                if (session)
                {
                    return true;
                }
            }

            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature != null && tableFeature.table != null && tableFeature.table.config != null)
            {
                if (tableFeature.table.config.gameType == TableConfiguration.GameType.Jump)
                {
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
