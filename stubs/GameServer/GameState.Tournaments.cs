// Stands in for the game server's tournament and messaging settings and what it keeps of a
// player for them: the chips a tournament table starts with, the popups the game server pushes
// at login (by prefab name) and, per player, the popups pushed and the generic popup grants.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class GameState
    {
        /// <summary>
        /// The chips every player of a tournament table starts with: 1500, or the environment's
        /// TOURNAMENT_STACK.
        /// </summary>
        public long tournamentStack = long.TryParse(Environment.GetEnvironmentVariable("TOURNAMENT_STACK"), out long stack) ? stack : 1500;

        /// <summary>
        /// The popups (GenericPopup, PlayerLoveWeekPopup, MessagingPopup) the game server pushes
        /// to each player once, after a login: none, or the environment's UMT_POPUPS (names
        /// separated by commas).
        /// </summary>
        public readonly List<string> messagingPopups = new List<string>((Environment.GetEnvironmentVariable("UMT_POPUPS") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries));

        /// <summary>
        /// The competition event the stand-in runs this week: the heads-up Sit &amp; Go duel
        /// ("SitNGo"), or the environment's COMPETITION_EVENT ("Shootout": the event of the first
        /// shootout, whose later rounds the popup offers to skip to for gold).
        /// </summary>
        public string competitionEvent = Environment.GetEnvironmentVariable("COMPETITION_EVENT") ?? "SitNGo";
    }

    public partial class Player
    {
        public readonly HashSet<string> messagingPopupsPushed = new HashSet<string>();
        public readonly HashSet<string> genericPopupGrants = new HashSet<string>();
        public DateTime playerLoveWeekStart = DateTime.MinValue;
    }
}
