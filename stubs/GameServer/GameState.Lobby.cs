// Stands in for the game server's state of a player's lobby extras: the Uber account link, the
// introductions a new account has already seen and whether the progressive lucky bonus is offered.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class Player
    {
        /// <summary>
        /// The player's Uber account is linked (Uber_GetStatus answers authed); a new account
        /// starts linked when the environment variable UBER_LINKED is 1.
        /// </summary>
        public bool uberLinked = Environment.GetEnvironmentVariable("UBER_LINKED") == "1";
    }

    public partial class GameState
    {
        /// <summary>
        /// The introductions (FTUE keys) a new account starts having seen: none, or the
        /// environment's STANDIN_FTUE_SEEN, separated by commas (holdemCard: the lobby shows the
        /// competition event from the first start).
        /// </summary>
        public readonly List<string> newPlayersFtueSeen = new List<string>((Environment.GetEnvironmentVariable("STANDIN_FTUE_SEEN") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries));

        /// <summary>
        /// STANDIN_NO_PROGRESSIVE_LUCKY_BONUS=1: the levers leave the progressive lucky bonus out,
        /// so the lobby shows the plain lucky bonus button.
        /// </summary>
        public bool noProgressiveLuckyBonus = Setting("STANDIN_NO_PROGRESSIVE_LUCKY_BONUS") == "1";
    }
}
