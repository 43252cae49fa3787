using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.JSON;
using Wellezo.Poker.UI;
using Xunit;

namespace Tests.Automation
{
    /// <summary>
    /// The game's manager with its server kept on: in this build its Start switches the server
    /// off (Destroy(this)); a host that wants the server keeps the component. Everything else is
    /// the game's PokerHierarchyManager.
    /// </summary>
    public class DriverHierarchyManager : PokerHierarchyManager
    {
        void Start()
        {
        }
    }

    /// <summary>
    /// A test driver on 127.0.0.1 talks to the automation server that the manager opens on port
    /// 9001 when it wakes: one command a line, and the reply, a line too, written once the command
    /// has run on the frame thread.
    /// </summary>
    [Collection(AutomationCollection.Name)]
    public sealed class AutomationServerTests : IDisposable
    {
        private const int Port = 9001;

        private readonly HierarchyManager manager;
        private readonly TcpClient client;
        private readonly StreamReader reader;
        private readonly NetworkStream stream;

        public AutomationServerTests()
        {
            EngineHost.Reset();
            manager = new GameObject("Automation").AddComponent<DriverHierarchyManager>();
            client = new TcpClient("127.0.0.1", Port);
            stream = client.GetStream();
            reader = new StreamReader(stream, Encoding.ASCII);
        }

        public void Dispose()
        {
            EngineHost.Reset();
            client.Close();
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
            string previousDataPath = EngineHost.DataPath;
            string previousId = EngineHost.DeviceUniqueIdentifier;
            string dataPath = Path.Combine(Path.GetTempPath(), "automation-" + Guid.NewGuid().ToString("N"));
            try
            {
                EngineHost.DataPath = dataPath;
                EngineHost.DeviceUniqueIdentifier = "automation-device-7";
                EngineHost.ScreenWidth = 1024;
                EngineHost.ScreenHeight = 768;

                Assert.Equal("PING", Ask("PING"));
                Assert.Equal("GETIPID:automation-device-7", Ask("GETIPID"));
                Assert.Equal("GETDEVICEDIMENSIONS:1024,768", Ask("GETDEVICEDIMENSIONS"));
                Assert.Same(manager, HierarchyManager.Instance);
            }
            finally
            {
                EngineHost.DataPath = previousDataPath;
                EngineHost.DeviceUniqueIdentifier = previousId;
                EngineHost.ScreenWidth = 1280;
                EngineHost.ScreenHeight = 720;
                if (Directory.Exists(dataPath))
                {
                    Directory.Delete(dataPath, true);
                }
            }
        }

        /// <summary>
        /// A small lobby: a camera that maps one world unit to one pixel of the 1280x720 screen, a
        /// root with a label, a button sprite with a collider and a card, a root without children
        /// and an inactive root.
        /// </summary>
        [Fact]
        public void RefreshDescribesTheVisibleHierarchyAndWaitForObjectAnswersOnceItShows()
        {
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.orthographicSize = 360f;
            var lobby = new GameObject("Lobby").transform;
            var title = Widget<UILabel>("Title", lobby, new Vector3(-340f, 260f, 0f), 200, 40);
            title.GetComponent<UILabel>().text = "Poker Lobby";
            var play = Widget<UISprite>("Play", lobby, new Vector3(100f, -60f, 0f), 160, 80);
            play.AddComponent<BoxCollider>();
            var card = new GameObject("Card");
            card.transform.parent = lobby;
            // Without its prefab's sprites and animation the card's Awake logs an error; the
            // calculators need only the component and its "Card Front" sprites.
            card.AddComponent<CardSprite>();
            var front = new GameObject("Card Front").transform;
            front.parent = card.transform;
            Widget<UISprite>("Front Rank", front, Vector3.zero, 20, 20).GetComponent<UISprite>().spriteName = "rank_A";
            Widget<UISprite>("Front Suit", front, Vector3.zero, 20, 20).GetComponent<UISprite>().spriteName = "suit_spade";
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
            var cardNode = Node(children, "Card_0");
            Assert.Equal("CardSprite", cardNode["Type"]);
            Assert.Equal("rank_A,suit_spade", cardNode["Value"]);

            // GETFILTERS names each calculator's bit; REFRESH with the label bit keeps the labels
            // (and cards, which every filter shows), flattened to the top.
            string[] filters = Ask("GETFILTERS").Substring("GETFILTERS:".Length).Split(',');
            Assert.Equal(new[] { "ALL", CoordinatesCalculator.SHOW_ALL.ToString() }, filters[^2..]);
            int labelBit = int.Parse(filters[Array.IndexOf(filters, "UILABEL") + 1]);
            roots = (List<object>)Json.Deserialize(Ask("REFRESH:" + labelBit).Substring("REFRESH:".Length));
            Assert.NotNull(Node(roots, "Title_0"));
            Assert.NotNull(Node(roots, "Card_0"));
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
