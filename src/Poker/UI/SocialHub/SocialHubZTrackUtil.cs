namespace Wellezo.Poker.UI.SocialHub
{
    using Wellezo.Poker.Unity.FriendPresence;

    /// <summary>
    /// Tracking names shared by the social hub's reports.
    /// </summary>
    public static class SocialHubZTrackUtil
    {
        /// <summary>
        /// The tracking class of a friend's status as the friend list gives it ("Lobby", "Table",
        /// "Tournament", "Offline"); null for a status it does not know.
        /// </summary>
        public static string PlayerStatus(string playerStatus)
        {
            switch (playerStatus)
            {
                case FriendPresenceDataSource.PlayerStatusLobby:
                    return "lobby";
                case FriendPresenceDataSource.PlayerStatusTable:
                    return "table";
                case FriendPresenceDataSource.PlayerStatusTournament:
                    return "tournament";
                case FriendPresenceDataSource.PlayerStatusOffline:
                    return "offline";
                default:
                    return null;
            }
        }
    }
}
