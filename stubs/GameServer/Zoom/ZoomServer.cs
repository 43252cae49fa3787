// Stands in for the Zoom presence server: a TCP listener on 127.0.0.1 speaking newline-ended
// text messages "<protocolVersion> <command> key:value ...". It takes connect (the player, its
// hash from Zoom_GetConnectionInfo and its friend list), update (the player's server, room and
// stakes) and ping, and pushes "1 update <snuid> <serverId> <roomId> <stakes>" to every connected
// player who lists the changed player as a friend (serverId -1 when offline); a player with no
// presence client of its own is reported from the game server's moves to its friends and buddies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer.Zoom
{
    /// <summary>
    /// Start listens on loopback (a requested port of 0 gets a free one, read back into port) and
    /// runs a background accept thread, which gives each socket its own background reader thread;
    /// every trimmed line is handled under GameState.instance.sync. A socket joins clients only
    /// after a connect whose hash equals HashFor, which uses string.GetHashCode and so matches only
    /// within the same process on .NET Core; before that, update is ignored. When a reader ends,
    /// its client is removed and, if it had connected, friends hear it as offline. The static
    /// running field holds the last started server so PresenceChanged can reach it, and Dispose
    /// clears it.
    /// </summary>
    public class ZoomServer : IDisposable
    {
        public const string ProtocolVersion = "1";
        public const int Offline = -1;

        private class ZoomClient
        {
            public TcpClient tcp;
            public Player player;
            public string id;
            public HashSet<string> friends = new HashSet<string>();
            public int serverId = Offline;
            public int roomId = Offline;
            public string stakes = "-";
            public readonly object writeLock = new object();
        }

        private static ZoomServer running;

        private TcpListener listener;
        private Thread thread;
        private readonly List<ZoomClient> clients = new List<ZoomClient>();
        private bool disposed;

        public int port { get; private set; }

        /// <summary>
        /// The pings (a client's heartbeat) received.
        /// </summary>
        public int pings { get; private set; }

        /// <summary>
        /// Whether the player's presence client has connected (sent its connect).
        /// </summary>
        public bool IsConnected(string zid)
        {
            lock (GameState.instance.sync)
            {
                return clients.Any(c => c.player != null && c.player.zid == zid);
            }
        }

        /// <summary>
        /// The hash the presence server expects of the player (Zoom_GetConnectionInfo hands it out).
        /// </summary>
        public static string HashFor(Player player)
        {
            return ("zoom:" + player.sfxHash).GetHashCode().ToString("x8", CultureInfo.InvariantCulture);
        }

        public void Start(int requestedPort)
        {
            running = this;
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            thread = new Thread(AcceptLoop);
            thread.IsBackground = true;
            thread.Name = "GameServer.Zoom";
            thread.Start();
        }

        private void AcceptLoop()
        {
            while (!disposed)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                ZoomClient client = new ZoomClient { tcp = tcp };
                Thread reader = new Thread(() => ReadLoop(client));
                reader.IsBackground = true;
                reader.Name = "GameServer.Zoom.Client";
                reader.Start();
            }
        }

        private void ReadLoop(ZoomClient client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.tcp.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }
                    ServerLog.Line("zoom", "{0} -> {1}", client.id ?? "?", line);
                    lock (GameState.instance.sync)
                    {
                        Handle(client, line.Trim());
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            lock (GameState.instance.sync)
            {
                clients.Remove(client);
                if (client.id != null)
                {
                    client.serverId = Offline;
                    client.roomId = Offline;
                    Broadcast(client);
                }
            }
            ServerLog.Line("zoom", "{0} disconnected", client.id ?? "?");
        }

        private void Handle(ZoomClient client, string line)
        {
            string[] items = line.Split(' ');
            if (items.Length < 2)
            {
                return;
            }
            Dictionary<string, string> fields = new Dictionary<string, string>();
            for (int i = 2; i < items.Length; i++)
            {
                int colon = items[i].IndexOf(':');
                if (colon > 0)
                {
                    fields[items[i].Substring(0, colon)] = items[i].Substring(colon + 1);
                }
            }
            string value;
            switch (items[1])
            {
                case "connect":
                    string zid = fields.TryGetValue("zid", out value) ? value : string.Empty;
                    Player player = FindByAnyId(zid);
                    string hash = fields.TryGetValue("hash", out value) ? value : string.Empty;
                    if (player == null || hash != HashFor(player))
                    {
                        ServerLog.Line("zoom", "connect refused for zid={0}", zid);
                        client.tcp.Close();
                        return;
                    }
                    client.player = player;
                    client.id = zid;
                    client.friends = new HashSet<string>((fields.TryGetValue("friends", out value) ? value : string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    client.serverId = ParseInt(fields, "server");
                    client.roomId = ParseInt(fields, "room");
                    clients.Add(client);
                    foreach (string friend in client.friends)
                    {
                        ZoomClient friendClient = clients.FirstOrDefault(c => c.id == friend || c.player != null && (c.player.zid == friend || c.player.uidText == friend));
                        if (friendClient != null)
                        {
                            Send(client, UpdateLine(friend, friendClient.serverId, friendClient.roomId, friendClient.stakes));
                        }
                        else
                        {
                            Player friendPlayer = FindByAnyId(friend);
                            bool online = friendPlayer != null && friendPlayer.roomId >= 0;
                            Send(client, UpdateLine(friend, online ? friendPlayer.serverId : Offline, online ? friendPlayer.roomId : Offline, "-"));
                        }
                    }
                    Broadcast(client);
                    break;
                case "update":
                    if (client.id == null)
                    {
                        return;
                    }
                    client.serverId = ParseInt(fields, "server");
                    client.roomId = ParseInt(fields, "room");
                    client.stakes = fields.TryGetValue("stakes", out value) && value.Length > 0 ? value : "-";
                    Broadcast(client);
                    break;
                case "ping":
                    pings++;
                    Send(client, ProtocolVersion + " ping" + (fields.TryGetValue("t", out value) ? " t:" + value : string.Empty));
                    break;
                default:
                    ServerLog.Line("zoom", "command {0} is not answered", items[1]);
                    break;
            }
        }

        private static int ParseInt(Dictionary<string, string> fields, string key)
        {
            string value;
            int number;
            return fields.TryGetValue(key, out value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : Offline;
        }

        private static Player FindByAnyId(string id)
        {
            Player player = GameState.instance.FindPlayer(id);
            if (player != null)
            {
                return player;
            }
            return GameState.instance.FindPlayerBy(p => p.uidText == id);
        }

        private static string UpdateLine(string id, int serverId, int roomId, string stakes)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} update {1} {2} {3} {4}", ProtocolVersion, id, serverId, roomId, stakes);
        }

        /// <summary>
        /// A player with no presence client of its own was moved by the game server: the presence
        /// clients of its friends and game-server buddies hear where it is now, with the table's
        /// blinds as stakes.
        /// </summary>
        private void GameServerMoved(Player moved)
        {
            if (clients.Any(c => c.player == moved))
            {
                return;
            }
            Room room = moved.roomId >= 0 ? GameState.instance.GetRoom(moved.roomId) : null;
            string stakes = room == null || room.isLobby ? "-" : room.smallBlind.ToString(CultureInfo.InvariantCulture) + "/" + room.bigBlind.ToString(CultureInfo.InvariantCulture);
            foreach (ZoomClient other in clients)
            {
                if (other.player != null && (other.player.buddies.Contains(moved.zid) || other.friends.Contains(moved.zid) || other.friends.Contains(moved.uidText)))
                {
                    Send(other, UpdateLine(moved.zid, room == null ? Offline : moved.serverId, room == null ? Offline : moved.roomId, stakes));
                }
            }
        }

        /// <summary>
        /// The changed client's presence goes to everyone listing it as a friend.
        /// </summary>
        private void Broadcast(ZoomClient changed)
        {
            foreach (ZoomClient other in clients)
            {
                if (other == changed || changed.player == null)
                {
                    continue;
                }
                foreach (string friend in other.friends)
                {
                    if (friend == changed.id || friend == changed.player.zid || friend == changed.player.uidText)
                    {
                        Send(other, UpdateLine(friend, changed.serverId, changed.roomId, changed.stakes));
                    }
                }
            }
        }

        private static void Send(ZoomClient client, string line)
        {
            ServerLog.Line("zoom", "{0} <- {1}", client.id ?? "?", line);
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            try
            {
                lock (client.writeLock)
                {
                    client.tcp.GetStream().Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// The game server moved the player (joined a room, went offline): its presence subscribers
        /// hear of it, and so do the Zoom clients of its friends when it has no Zoom client of its own
        /// (one that has hears it from its own update).
        /// </summary>
        public static void PresenceChanged(Player player)
        {
            Sfx.SfxServer sfx = Sfx.SfxServer.instance;
            if (sfx != null)
            {
                sfx.PresenceChangedForSubscribers(player);
            }
            if (running != null)
            {
                running.GameServerMoved(player);
            }
        }

        public void Dispose()
        {
            disposed = true;
            try
            {
                listener.Stop();
            }
            catch (SocketException)
            {
            }
            lock (GameState.instance.sync)
            {
                foreach (ZoomClient client in clients.ToArray())
                {
                    client.tcp.Close();
                }
                clients.Clear();
            }
            if (running == this)
            {
                running = null;
            }
        }
    }
}
