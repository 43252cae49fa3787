// Stands in for the game server's state of a player's lobby extras: the Uber account link.
using System;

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
}
