/*
 * Fills a friend list row dictionary from a PlayerPresence. It sets the online flag and, through
 * SetStatus, a status value and localized location text. The status is chosen by asking the cached
 * friend presence feature about the room and server. The checks run in a fixed order (lobby room,
 * tournament server, table room), so the first match wins. Offline players get no server or room
 * ids.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.FriendPresence;
using Wellezo.Poker.Unity.FriendPresence;

namespace Wellezo.Poker.Unity.UI.Social
{
    /// <summary>
    /// Writes where a player is, as the game server's presence tells it, into a friend list row:
    /// online or not, the server and room, and the status and location label (lobby, tournament,
    /// a table, the player's own table, offline).
    /// </summary>
    public static class PlayerPresenceData
    {
        public const string OfflineLocKey = "friendlist.cell.offline";
        public const string LobbyLocKey = "friendlist.cell.lobby";
        public const string TournamentLocKey = "friendlist.cell.tournament";
        public const string TableLocKey = "friendlist.cell.table";
        public const string SameRoomLocKey = "friendlist.cell.sameRoom";

        public static void AddPlayerPresenceToDictionary(Dictionary<string, object> dictionary, PlayerPresence presence)
        {
            // Null input leaves the row untouched.
            if (dictionary == null || presence == null)
            {
                return;
            }

            dictionary[FriendPresenceDataSource.IsOnlineKey] = presence.isOnline;
            if (!presence.isOnline)
            {
                SetStatus(dictionary, FriendPresenceDataSource.PlayerStatusOffline, OfflineLocKey);
                return;
            }

            dictionary[FriendPresenceDataSource.ServerIdKey] = presence.serverId;
            dictionary[FriendPresenceDataSource.RoomIdKey] = presence.roomId;

            FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetCached<FriendPresenceFeature>();
            // When the presence feature is not loaded, an online player shows as in the lobby,
            // with the server and room ids already written.
            if (friendPresence == null)
            {
                SetStatus(dictionary, FriendPresenceDataSource.PlayerStatusLobby, LobbyLocKey);
                return;
            }

            if (friendPresence.IsLobby(presence.roomId))
            {
                SetStatus(dictionary, FriendPresenceDataSource.PlayerStatusLobby, LobbyLocKey);
            }
            else if (friendPresence.IsServerTypeTournament(presence.serverId))
            {
                SetStatus(dictionary, FriendPresenceDataSource.PlayerStatusTournament, TournamentLocKey);
            }
            else if (friendPresence.IsAtTable(presence.roomId))
            {
                // The same-room check only picks the label, own table or other table. The status
                // is the table status in both cases.
                bool sameRoom = friendPresence.IsSameRoom(presence.roomId, presence.serverId);
                SetStatus(dictionary, FriendPresenceDataSource.PlayerStatusTable, sameRoom ? SameRoomLocKey : TableLocKey);
            }
            else
            {
                // An online presence that matches no known place is shown as offline, and its
                // isOnline value is overwritten. The server and room ids written above remain in
                // the row.
                dictionary[FriendPresenceDataSource.IsOnlineKey] = false;
                SetStatus(dictionary, FriendPresenceDataSource.PlayerStatusOffline, OfflineLocKey);
            }
        }

        private static void SetStatus(Dictionary<string, object> dictionary, string status, string locationLocKey)
        {
            dictionary[FriendPresenceDataSource.PlayerStatusKey] = status;
            // The row stores the localized text, not the key.
            dictionary[FriendPresenceDataSource.UserLocationKey] = locationLocKey.ZLocalize();
        }
    }
}
