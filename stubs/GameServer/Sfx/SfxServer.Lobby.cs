// Stands in for a lost connection of the SmartFox game server: the host can drop a player's
// socket as a network failure would (the seat is kept, so the next login offers the rejoin).
namespace GameServer.Sfx
{
    public partial class SfxServer
    {
        /// <summary>
        /// Closes the socket of the player's connection without a logout; false when the player
        /// has none.
        /// </summary>
        public bool DropConnection(string zid)
        {
            lock (GameState.instance.sync)
            {
                Player player = GameState.instance.FindPlayer(zid);
                SfxClient client = player == null ? null : FindClient(player);
                if (client == null)
                {
                    return false;
                }
                ServerLog.Line("sfx", "{0}: connection dropped", client.name);
                client.Close();
                return true;
            }
        }
    }
}
