using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.JSON;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Automation
{
    /// <summary>
    /// J83-J85 from the start the player makes: the Bootstrap view's PokerHierarchyManager opens
    /// the automation server on port 9001, and a driver on 127.0.0.1 sends one command a line and
    /// reads the reply, a line too, written once the command has run on the frame thread.
    /// </summary>
    [Collection(AutomationCollection.Name)]
    public sealed class AutomationServerTests : Tests.Infra.ProgramStartTestBase
    {
        private const int Port = 9001;

        private TcpClient client;
        private StreamReader reader;
        private NetworkStream stream;

        public override void Dispose()
        {
            if (client != null)
            {
                client.Close();
            }
            base.Dispose();
        }

        private void Connect()
        {
            client = new TcpClient("127.0.0.1", Port);
            stream = client.GetStream();
            reader = new StreamReader(stream, Encoding.ASCII);
        }

        private Task<string> Send(string command)
        {
            Task<string> reply = reader.ReadLineAsync();
            byte[] bytes = Encoding.ASCII.GetBytes(command + "\n");
            stream.Write(bytes, 0, bytes.Length);
            return reply;
        }

        private string Ask(string command)
        {
            Task<string> reply = Send(command);
            Assert.True(EngineHost.RunUntil(() => reply.IsCompleted, 10f), "no reply to " + command);
            return reply.Result;
        }

        private static Dictionary<string, object> Node(List<object> nodes, string name)
        {
            foreach (object o in nodes)
            {
                var node = (Dictionary<string, object>)o;
                if ((string)node["inDriverName"] == name)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>The node down the path of names (each node's name is the object's name and a number).</summary>
        private static Dictionary<string, object> Find(List<object> nodes, string[] path, int depth)
        {
            foreach (object o in nodes)
            {
                var node = (Dictionary<string, object>)o;
                if (((string)node["inDriverName"]).StartsWith(path[depth] + "_"))
                {
                    return depth == path.Length - 1 ? node : Find((List<object>)node["children"], path, depth + 1);
                }
            }
            return null;
        }

        /// <summary>The values of the cards (rank and suit sprites) among the nodes, by the path of node names.</summary>
        private static void Cards(List<object> nodes, string path, Dictionary<string, string> cards)
        {
            foreach (object o in nodes)
            {
                var node = (Dictionary<string, object>)o;
                string at = path + "/" + node["inDriverName"];
                if (node.TryGetValue("Type", out object type) && (string)type == "CardSprite")
                {
                    cards[at] = (string)node["Value"];
                }
                Cards((List<object>)node["children"], at, cards);
            }
        }

        /// <summary>The values of the cards in the REFRESH reply, by the path of node names.</summary>
        private static Dictionary<string, string> CardsIn(string reply)
        {
            var cards = new Dictionary<string, string>();
            Cards((List<object>)Json.Deserialize(reply.Substring("REFRESH:".Length)), "", cards);
            return cards;
        }

        private static GameObject Widget<T>(string name, Transform parent, Vector3 position, int width, int height) where T : UIWidget
        {
            var go = new GameObject(name);
            go.transform.parent = parent;
            go.transform.position = position;
            go.AddComponent<T>().SetDimensions(width, height);
            return go;
        }

        [Fact]
        public void DriverChecksLivenessAndReadsDeviceIdAndScreenSize()
        {
            Connect();
            Assert.Equal("PING", Ask("PING"));
            Assert.Equal("GETIPID:" + EngineHost.DeviceUniqueIdentifier, Ask("GETIPID"));
            Assert.Equal("GETDEVICEDIMENSIONS:1280,720", Ask("GETDEVICEDIMENSIONS"));
            Assert.IsType<PokerHierarchyManager>(HierarchyManager.Instance);
        }

        /// <summary>
        /// A driver's write may reach the server in one read with the next line, or with the start
        /// of it: each line is answered, in order.
        /// </summary>
        [Fact]
        public void LinesReadTogetherAreEachAnswered()
        {
            Connect();
            Task<string> reply = Send("PING\nGETIPID");
            Assert.True(EngineHost.RunUntil(() => reply.IsCompleted, 10f), "no reply to PING");
            Assert.Equal("PING", reply.Result);
            reply = reader.ReadLineAsync();
            Assert.True(EngineHost.RunUntil(() => reply.IsCompleted, 10f), "no reply to GETIPID");
            Assert.Equal("GETIPID:" + EngineHost.DeviceUniqueIdentifier, reply.Result);

            reply = reader.ReadLineAsync();
            byte[] bytes = Encoding.ASCII.GetBytes("PING\nGETDEVICE");
            stream.Write(bytes, 0, bytes.Length);
            Assert.True(EngineHost.RunUntil(() => reply.IsCompleted, 10f), "no reply to PING");
            Assert.Equal("PING", reply.Result);
            Assert.Equal("GETDEVICEDIMENSIONS:1280,720", Ask("DIMENSIONS"));
        }

        /// <summary>
        /// At the lobby REFRESH describes the shipped view within the 1280x720 screen, and
        /// WAITFOROBJECT answers once the table's screen shows after Play Now, where REFRESH gives
        /// the rank and suit of the player's dealt cards, under every filter.
        /// </summary>
        [Fact]
        public void RefreshDescribesTheLobbyOnScreenAndWaitForObjectAnswersAtTheTable()
        {
            // A driver connects within the server's window from the start (30 s of game time).
            Connect();
            TapGuestLogin();
            // Play takes the stakes the card shows, which come with the table list.
            WaitForText("$50/$100");
            string reply = Ask("REFRESH");
            Assert.StartsWith("REFRESH:", reply);
            var roots = (List<object>)Json.Deserialize(reply.Substring("REFRESH:".Length));
            var play = Find(roots, "LobbyScreen/SmartLobby/Grid/HoldemCard/Play".Split('/'), 0);
            Assert.NotNull(play);
            Assert.InRange(float.Parse((string)play["x"]), 0f, 1280f);
            Assert.InRange(float.Parse((string)play["y"]), 0f, 720f);
            // The cards may still be springing into place: at a fractional position the Play button's
            // collider, 1 px wide, measures 0.99994 or 1.00006 in floats.
            Assert.InRange(MathF.Round(float.Parse((string)play["w"])), 1f, 1280f);

            Task<string> waited = Send("WAITFOROBJECT:HoldemScreen");
            Tap("HoldemCard/Play");
            // The command gives up after 30 s of game time, so the table's load is waited for at the player's pace.
            WaitInRealTime(() => waited.IsCompleted, 20f, "the answer to WAITFOROBJECT");
            Assert.Equal("WAITFOROBJECT:HoldemScreen", waited.Result);

            // Once seated, the stand-in deals the player the ace of spades and the ten of diamonds.
            // The table's clocks run against the server's, so the waits keep the player's pace.
            StandIn.GameState state = StandIn.GameState.instance;
            StandIn.Player guest = state.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest);
            WaitInRealTime(() => guest.roomId != StandIn.GameState.LobbyRoomId && state.rooms[guest.roomId].seats.Any(s => s.zid == guest.zid), 20f, "a seat at the table");
            state.rooms[guest.roomId].game.StackNextDeck(new StandIn.Sfx.Card { rank = 14, suit = 3 }, new StandIn.Sfx.Card { rank = 10, suit = 1 });
            WaitInRealTime(() => Find("MainPlayerChiclet/HoleCards/Cards/RightHoleCardAnchor/PlayingCard(Clone)") != null, 20f, "the player's dealt cards");
            Dictionary<string, string> cards = CardsIn(Ask("REFRESH"));
            Assert.Equal(new[] { "Ace,CornerSpade", "Ten,CornerDiamond" }, new[] { "Left", "Right" }.Select(side =>
                cards.Single(c => c.Key.Contains("/MainPlayerChiclet_") && c.Key.Contains("/" + side + "HoleCardAnchor_")).Value));
            // REFRESH with the label bit keeps the cards too (every filter shows them), flattened to the top.
            string[] filters = Ask("GETFILTERS").Substring("GETFILTERS:".Length).Split(',');
            cards = CardsIn(Ask("REFRESH:" + filters[Array.IndexOf(filters, "UILABEL") + 1]));
            Assert.Superset(new HashSet<string> { "Ace,CornerSpade", "Ten,CornerDiamond" }, new HashSet<string>(cards.Values));
        }

        /// <summary>
        /// A small lobby: a camera that maps one world unit to one pixel of the 1280x720 screen, a
        /// root with a label and a button sprite with a collider, a root without children
        /// and an inactive root.
        /// </summary>
        [Fact]
        public void RefreshDescribesTheVisibleHierarchyAndWaitForObjectAnswersOnceItShows()
        {
            EngineHost.Reset();
            new GameObject("Automation").AddComponent<PokerHierarchyManager>();
            Connect();
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.orthographicSize = 360f;
            var lobby = new GameObject("Lobby").transform;
            var title = Widget<UILabel>("Title", lobby, new Vector3(-340f, 260f, 0f), 200, 40);
            title.GetComponent<UILabel>().text = "Poker Lobby";
            var play = Widget<UISprite>("Play", lobby, new Vector3(100f, -60f, 0f), 160, 80);
            play.AddComponent<BoxCollider>();
            new GameObject("Lonely");
            var hidden = new GameObject("Hidden");
            new GameObject("Inside").transform.parent = hidden.transform;
            hidden.SetActive(false);

            string reply = Ask("REFRESH");
            Assert.StartsWith("REFRESH:", reply);
            var roots = (List<object>)Json.Deserialize(reply.Substring("REFRESH:".Length));
            Assert.Null(Node(roots, "Lonely_0"));
            Assert.Null(Node(roots, "Hidden_0"));
            var lobbyNode = Node(roots, "Lobby_0");
            var children = (List<object>)lobbyNode["children"];

            // Screen rectangles, y from the top: the label's centre is 300 px right and 100 px
            // down from the top left corner.
            var titleNode = Node(children, "Title_0");
            Assert.Equal("300", titleNode["x"]);
            Assert.Equal("100", titleNode["y"]);
            Assert.Equal("200", titleNode["w"]);
            Assert.Equal("40", titleNode["h"]);
            Assert.Equal("UILabel", titleNode["Type"]);
            Assert.Equal("Poker Lobby", titleNode["Value"]);
            var playNode = Node(children, "Play_0");
            Assert.Equal("740", playNode["x"]);
            Assert.Equal("420", playNode["y"]);
            Assert.Equal("160", playNode["w"]);

            // GETFILTERS names each calculator's bit; REFRESH with the label bit keeps the labels,
            // flattened to the top.
            string[] filters = Ask("GETFILTERS").Substring("GETFILTERS:".Length).Split(',');
            Assert.Equal(new[] { "ALL", CoordinatesCalculator.SHOW_ALL.ToString() }, filters[^2..]);
            int labelBit = int.Parse(filters[Array.IndexOf(filters, "UILABEL") + 1]);
            roots = (List<object>)Json.Deserialize(Ask("REFRESH:" + labelBit).Substring("REFRESH:".Length));
            Assert.NotNull(Node(roots, "Title_0"));
            Assert.Null(Node(roots, "Lobby_0"));
            Assert.Null(Node(roots, "Play_0"));

            // WAITFOROBJECT polls once a second and answers when the object shows.
            Task<string> waited = Send("WAITFOROBJECT:Dialog");
            // Frames of 5 ms keep this within a few of its 30 one-second polls.
            Assert.False(EngineHost.RunUntil(() => waited.IsCompleted, 0.5f, 0.005f));
            new GameObject("Dialog").transform.parent = lobby;
            Assert.True(EngineHost.RunUntil(() => waited.IsCompleted, 10f));
            Assert.Equal("WAITFOROBJECT:Dialog", waited.Result);
        }

        [Fact]
        public void SetActiveServerSwitchesTheBackend()
        {
            Connect();
            ServerConfig.Server previous = ServerConfig.activeServer;
            int changes = 0;
            Action counter = () => changes++;
            ServerConfig.activeServerChanged += counter;
            try
            {
                Assert.Equal("SET_ACTIVE_SERVER:Success", Ask("SET_ACTIVE_SERVER:127.0.0.1:slice7"));
                Assert.Equal("http://127.0.0.1/slice7", ServerConfig.activeServer.baseUrl);
                Assert.StartsWith("http://127.0.0.1/slice7/", ServerConfig.activeServer.ajaxPath);
                Assert.Equal(1, changes);

                // Production is the first server of AppConfig's list.
                Assert.Equal("SET_ACTIVE_SERVER:Success", Ask("SET_ACTIVE_SERVER:Production"));
                Assert.Same(AppConfig.instance.serverList.Servers[0], ServerConfig.activeServer);

                Assert.Equal("SET_ACTIVE_SERVER:Failure", Ask("SET_ACTIVE_SERVER:Staging"));
                Assert.Equal(2, changes);
            }
            finally
            {
                ServerConfig.activeServerChanged -= counter;
                ServerConfig.activeServer = previous;
            }
        }
    }
}
