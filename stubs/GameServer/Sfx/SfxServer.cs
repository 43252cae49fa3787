// Stands in for the SmartFox game server: a TCP listener on 127.0.0.1 whose messages are
// '\0'-terminated. It answers the version check, the zone login (logOK/logKO, then the lobby
// joinOK), getUserInfo, finding and joining rooms (findRoom, superJoin, hyperJoin), the table
// requests (sit, standUp, call, fold, raise; see TableGame), heartbeats, public chat and the
// buddy, gift and presence requests as far as the client's jobs use them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml.Linq;

namespace GameServer.Sfx
{
    /// <summary>
    /// One client connection: the player logged in on it, its SmartFox user id (the chat id) and
    /// the room it is in.
    /// </summary>
    public class SfxClient
    {
        private static int nextUserId = 1;

        public readonly TcpClient tcp;
        public readonly int userId;
        private readonly NetworkStream stream;
        private readonly object writeLock = new object();

        public Player player;
        public string zone;
        public int roomId = -1;
        public bool closed;

        public SfxClient(TcpClient tcp)
        {
            this.tcp = tcp;
            stream = tcp.GetStream();
            userId = Interlocked.Increment(ref nextUserId);
        }

        public string name
        {
            get { return player == null ? "#" + userId.ToString(CultureInfo.InvariantCulture) : player.zid; }
        }

        public void Send(string message)
        {
            if (closed)
            {
                return;
            }
            ServerLog.Line("sfx", "{0} <- {1}", name, message);
            byte[] text = Encoding.UTF8.GetBytes(message);
            byte[] bytes = new byte[text.Length + 1];
            Buffer.BlockCopy(text, 0, bytes, 0, text.Length);
            try
            {
                lock (writeLock)
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                closed = true;
            }
        }

        public void Close()
        {
            closed = true;
            tcp.Close();
        }
    }

    public partial class SfxServer : IDisposable
    {
        public const int ProtocolVersion = 14;
        public const long HeartbeatDelayMilliseconds = 20000;

        private TcpListener listener;
        private Thread thread;
        private readonly List<SfxClient> clients = new List<SfxClient>();
        private readonly List<Timer> timers = new List<Timer>();
        private bool disposed;

        /// <summary>
        /// The running server; the tables send through it.
        /// </summary>
        public static SfxServer instance { get; private set; }

        public int port { get; private set; }

        public void Start(int requestedPort)
        {
            instance = this;
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            thread = new Thread(AcceptLoop);
            thread.IsBackground = true;
            thread.Name = "GameServer.Sfx";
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
                SfxClient client = new SfxClient(tcp);
                lock (GameState.instance.sync)
                {
                    clients.Add(client);
                }
                ServerLog.Line("sfx", "{0} connected", client.name);
                Thread reader = new Thread(() => ReadLoop(client));
                reader.IsBackground = true;
                reader.Name = "GameServer.Sfx.Client";
                reader.Start();
            }
        }

        private void ReadLoop(SfxClient client)
        {
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[8192];
            try
            {
                NetworkStream stream = client.tcp.GetStream();
                while (true)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        break;
                    }
                    for (int i = 0; i < read; i++)
                    {
                        if (buffer[i] != 0)
                        {
                            pending.Add(buffer[i]);
                            continue;
                        }
                        string message = Encoding.UTF8.GetString(pending.ToArray());
                        pending.Clear();
                        Dispatch(client, message);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            Disconnected(client);
        }

        private void Dispatch(SfxClient client, string message)
        {
            ServerLog.Line("sfx", "{0} -> {1}", client.name, message);
            SfxRequest request = SfxRequest.Parse(message);
            if (request == null)
            {
                ServerLog.Line("sfx", "{0} sent a message this server does not read", client.name);
                return;
            }
            try
            {
                lock (GameState.instance.sync)
                {
                    if (request.messageType == "sys")
                    {
                        HandleSystem(client, request);
                    }
                    else if (request.messageType == "xt")
                    {
                        HandleExtension(client, request);
                    }
                    else
                    {
                        ServerLog.Line("sfx", "{0}: unknown message type {1}", client.name, request.messageType);
                    }
                }
            }
            catch (Exception e)
            {
                ServerLog.Line("sfx", "{0}: error handling {1}: {2}", client.name, request.action, e);
            }
        }

        private void Disconnected(SfxClient client)
        {
            lock (GameState.instance.sync)
            {
                client.closed = true;
                clients.Remove(client);
                Room room = GameState.instance.GetRoom(client.roomId);
                if (room != null && room.game != null)
                {
                    room.game.Disconnected(client);
                }
                if (client.player != null && FindClient(client.player) == null)
                {
                    client.player.roomId = -1;
                    client.player.serverId = -1;
                    Zoom.ZoomServer.PresenceChanged(client.player);
                }
            }
            ServerLog.Line("sfx", "{0} disconnected", client.name);
        }

        #region System messages

        private void HandleSystem(SfxClient client, SfxRequest request)
        {
            switch (request.action)
            {
                case "verChk":
                    // Every verChk gets apiOK here and the client's version is never read, whereas
                    // SmartFoxServer answers apiKO to a client API version it does not support.
                    client.Send(SfxMessages.Sys("apiOK", 0, string.Empty));
                    break;
                case "login":
                    Login(client, request);
                    break;
                case "logout":
                    LeaveRoom(client);
                    client.Send(SfxMessages.Sys("logout", -1, string.Empty));
                    client.player = null;
                    break;
                case "pubMsg":
                    PublicMessage(client, request);
                    break;
                case "roundTrip":
                    client.Send(SfxMessages.Sys("roundTripRes", client.roomId, string.Empty));
                    break;
                default:
                    ServerLog.Line("sfx", "{0}: system action {1} is not answered", client.name, request.action);
                    break;
            }
        }

        /// <summary>
        /// The nick is the player's game-server zid and the password the sfx hash of the login
        /// answer. logOK carries what LogOk reads (email = zid, name, points, rejoin fields);
        /// rejoinRoom names the table the player sat at when the connection went away.
        /// </summary>
        private void Login(SfxClient client, SfxRequest request)
        {
            XElement login = request.body.Element("login");
            string zone = login == null ? string.Empty : (string)login.Attribute("z") ?? string.Empty;
            string nick = request.ChildText(login, "nick");
            string password = request.ChildText(login, "pword");
            XElement dataElement = login == null ? null : login.Element("dataObj");
            SfxData data = dataElement == null ? new SfxData() : SfxData.FromXml(dataElement);

            Player player = GameState.instance.FindPlayer(nick);
            if (player == null)
            {
                client.Send(SfxMessages.XtXml("logKO", -1, new SfxData().Add("err", "Invalid Username. Try removing and reinstalling the application. If the problem persists, email support@help.example")));
                return;
            }
            if (player.sfxHash != password)
            {
                client.Send(SfxMessages.XtXml("logKO", -1, new SfxData().Add("err", "Wrong password. Email support@help.example to report this bug.")));
                return;
            }
            if (data.GetLong("protocolVersion", ProtocolVersion) > ProtocolVersion)
            {
                client.Send(SfxMessages.XtXml("logKO", -1, new SfxData().Add("err", "Client version no longer supported. Please reload the application to try again.")));
                return;
            }

            // A second connection of the same player replaces the first.
            SfxClient previous = FindClient(player);
            if (previous != null && previous != client)
            {
                LeaveRoom(previous);
                previous.player = null;
                previous.Close();
            }

            client.player = player;
            client.zone = zone;
            if (zone == CasinoZone)
            {
                CasinoLoggedIn(client);
                return;
            }

            Room rejoin = GameState.instance.GetRoom(player.lastTableRoomId);
            bool canRejoin = rejoin != null && rejoin.game != null && rejoin.game.SeatOf(player.zid) != null;
            SfxData answer = new SfxData()
                .Add("email", player.zid)
                .Add("name", player.firstName)
                .Add("points", player.chips)
                .Add("bonus", 0)
                .Add("usersOnline", clients.Count)
                .Add("rejoinRoom", canRejoin ? rejoin.id : -1);
            if (canRejoin)
            {
                answer.Add("rejoinTime", AjaxNow()).Add("rejoinType", 0).Add("rejoinPass", RejoinPass(player, rejoin.id));
            }
            client.Send(SfxMessages.XtXml("logOK", -1, answer));
            Join(client, GameState.instance.GetRoom(GameState.LobbyRoomId));
            SendMessagingPopups(client);
            SendLoyaltyTierUp(client);
        }

        private void PublicMessage(SfxClient client, SfxRequest request)
        {
            string text = request.ChildText(request.body, "txt");
            Room room = GameState.instance.GetRoom(client.roomId);
            // Public messages sent in the lobby, or with no room, are dropped without an answer in
            // this stub, while SmartFoxServer passes a public message to the users of whatever
            // room the sender is in.
            if (room == null || room.isLobby)
            {
                return;
            }
            string message = SfxMessages.Sys("pubMsg", room.id, string.Format(CultureInfo.InvariantCulture, "<user id='{0}' /><txt>{1}</txt>", client.userId, SfxMessages.Escape(text)));
            foreach (SfxClient member in ClientsInRoom(room.id))
            {
                member.Send(message);
            }
        }

        #endregion

        #region Rooms

        public IEnumerable<SfxClient> ClientsInRoom(int roomId)
        {
            List<SfxClient> members = new List<SfxClient>();
            foreach (SfxClient client in clients)
            {
                if (client.roomId == roomId && client.player != null && !client.closed)
                {
                    members.Add(client);
                }
            }
            return members;
        }

        public SfxClient FindClient(Player player)
        {
            foreach (SfxClient client in clients)
            {
                if (client.player == player && !client.closed)
                {
                    return client;
                }
            }
            return null;
        }

        /// <summary>
        /// joinOK as JoinOk reads it: the room id in body/@r, the room variables (statsUrl only for
        /// the lobby, which is how the client tells a lobby join) and the user list
        /// &lt;uLs&gt;&lt;u i m s p&gt;&lt;n&gt;zid&lt;/n&gt;&lt;vars&gt;&lt;var n='fullName'&gt;...
        /// </summary>
        public void Join(SfxClient client, Room room)
        {
            LeaveRoom(client);
            client.roomId = room.id;
            client.player.roomId = room.id;
            client.player.serverId = Web.EpService.HoldemServerId;

            StringBuilder vars = new StringBuilder("<vars>");
            if (room.isLobby)
            {
                AppendVar(vars, "statsUrl", GameState.instance.baseUrl + "/stats");
                AppendVar(vars, "adapterUrl", GameState.instance.baseUrl + "/adapter");
                AppendVar(vars, "serverName", "stand-in");
                AppendVar(vars, "achievementUrl", GameState.instance.baseUrl + "/achievements");
            }
            else
            {
                AppendVar(vars, "maxBuyin", room.maxBuyIn);
                AppendVar(vars, "minBuyin", room.minBuyIn);
                AppendVar(vars, "maxPlayers", room.maxPlayers);
                AppendVar(vars, "gameType", room.gameType);
                AppendVar(vars, "turnTimeout", room.turnTimeoutSeconds);
                AppendVar(vars, "sitsFilled", room.seatedCount);
                AppendVar(vars, "numberOfPlayers", room.seatedCount);
                AppendVar(vars, "smallBlind", room.smallBlind);
                AppendVar(vars, "bigBlind", room.bigBlind);
                AppendVar(vars, "tableType", room.tableType);
                if (room.entryFee > 0)
                {
                    AppendVar(vars, "entryFee", room.entryFee);
                }
                if (room.round != null)
                {
                    AppendVar(vars, "round", room.round.Value);
                }
            }
            vars.Append("</vars>");

            StringBuilder users = new StringBuilder();
            users.AppendFormat(CultureInfo.InvariantCulture, "<uLs r='{0}'>", room.id);
            foreach (SfxClient member in ClientsInRoom(room.id))
            {
                users.AppendFormat(CultureInfo.InvariantCulture, "<u i='{0}' m='0' s='0' p='-1'><n>{1}</n><vars><var n='fullName' t='s'>{2}</var></vars></u>",
                    member.userId, SfxMessages.Escape(member.player.zid), SfxMessages.Escape(member.player.fullName));
            }
            users.Append("</uLs>");

            client.Send(SfxMessages.Sys("joinOK", room.id, "<pid id='0' />" + vars + users));
            RequestHeartbeat(client);
            Zoom.ZoomServer.PresenceChanged(client.player);

            if (!room.isLobby)
            {
                client.player.lastTableRoomId = room.id;
                room.game.Joined(client);
            }
        }

        private static void AppendVar(StringBuilder vars, string name, object value)
        {
            string type = value is string ? "s" : "n";
            vars.AppendFormat(CultureInfo.InvariantCulture, "<var n='{0}' t='{1}'>{2}</var>", name, type, SfxMessages.Escape(Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        private void LeaveRoom(SfxClient client)
        {
            Room room = GameState.instance.GetRoom(client.roomId);
            client.roomId = -1;
            if (room != null && room.game != null)
            {
                room.game.Left(client);
            }
        }

        private static string RejoinPass(Player player, int roomId)
        {
            return (player.sfxHash + ":" + roomId.ToString(CultureInfo.InvariantCulture)).GetHashCode().ToString("x", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Heartbeats

        /// <summary>
        /// requestHeartBeat {id: "type:timestamp:roomId", delay}: the client answers with heartBeat
        /// after the delay (milliseconds), and is asked again.
        /// </summary>
        private void RequestHeartbeat(SfxClient client)
        {
            if (client.roomId < 0)
            {
                return;
            }
            string id = string.Format(CultureInfo.InvariantCulture, "1:{0}:{1}", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), client.roomId);
            client.Send(SfxMessages.XtString("requestHeartBeat", client.roomId, new SfxData().Add("id", id).Add("delay", HeartbeatDelayMilliseconds)));
        }

        #endregion

        /// <summary>
        /// Runs the action once after the delay, under the state lock (table turns, house players).
        /// </summary>
        public void After(int milliseconds, Action action)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (GameState.instance.sync)
                {
                    timers.Remove(timer);
                    if (disposed)
                    {
                        return;
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        ServerLog.Line("sfx", "timer error: {0}", e);
                    }
                }
                timer.Dispose();
            });
            lock (GameState.instance.sync)
            {
                timers.Add(timer);
            }
            timer.Change(milliseconds, Timeout.Infinite);
        }

        public static long AjaxNow()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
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
                foreach (SfxClient client in clients.ToArray())
                {
                    client.Close();
                }
                foreach (Timer timer in timers)
                {
                    timer.Dispose();
                }
                timers.Clear();
            }
        }
    }
}
