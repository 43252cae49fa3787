// Stands in for the game server's tournament settings: what the stand-in's tournament tables
// start from.
using System;

namespace GameServer
{
    public partial class GameState
    {
        /// <summary>
        /// The chips every player of a tournament table starts with: 1500, or the environment's
        /// TOURNAMENT_STACK.
        /// </summary>
        public long tournamentStack = long.TryParse(Environment.GetEnvironmentVariable("TOURNAMENT_STACK"), out long stack) ? stack : 1500;
    }
}
