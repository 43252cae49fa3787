using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Tests.Infra;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.TablePlay
{
    /// <summary>
    /// The table jobs from the program's start: a guest taps the lobby's Hold'em card and is
    /// seated against the stand-in's house player. The table's clocks (turns, heartbeats) run
    /// against the server's, so the waits here run frames at the player's pace of real time.
    /// </summary>
    public abstract class TableStartTestBase : ProgramStartTestBase
    {
        /// <summary>Runs frames of the real time passed, 30 a second, until the condition holds.</summary>
        protected static void RunUntil(Func<bool> done, float seconds = 20f, string what = "condition")
        {
            Assert.True(RunRealTime(done, seconds), what + " not met within " + seconds + "s; labels: " + string.Join(" | ", Labels().Where(l => l.Length > 0)));
        }

        /// <summary>Runs real-time frames for the seconds.</summary>
        protected static void RunFor(float seconds)
        {
            RunRealTime(() => false, seconds);
        }

        private static bool RunRealTime(Func<bool> done, float seconds)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds >= seconds)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(30);
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.RunFrame((float)(now - last));
                last = now;
            }
            return true;
        }

        /// <summary>Runs real-time frames until an active label shows the text.</summary>
        protected static void WaitForLabel(string text, float seconds = 20f)
        {
            RunUntil(() => Labels().Exists(l => l.Contains(text)), seconds, "a label showing \"" + text + "\"");
        }

        protected static StandIn.Player Guest
        {
            get { return StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest); }
        }

        protected static StandIn.Room Table
        {
            get { return StandIn.GameState.instance.rooms[Guest.roomId]; }
        }

        protected static StandIn.Seat GuestSeat
        {
            get { return Table.seats.FirstOrDefault(s => s.zid == Guest.zid); }
        }

        /// <summary>
        /// Logs in as a guest, taps Play on the Hold'em card once its stakes show and waits until
        /// the table has seated the guest (Play Now buys in for the table's maximum).
        /// </summary>
        protected void PlayNow()
        {
            TapGuestLogin();
            SitDown();
        }

        /// <summary>
        /// As PlayNow, for a guest who has a friend (buddies both ways) from the account's start:
        /// the friend list loads with the lobby, so the friend is made before it; returns the friend.
        /// </summary>
        protected StandIn.Player PlayNowWithFriend(string name)
        {
            Tap("GuestLoginButton");
            RunUntil(() => Guest != null, 20f, "the guest's account");
            StandIn.Player friend = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, name);
            Guest.buddies.Add(friend.zid);
            friend.buddies.Add(Guest.zid);
            WaitForScreen(Wellezo.Poker.UI.Screens.LobbyScreen.Name);
            CloseWelcome();
            SitDown();
            return friend;
        }

        private void SitDown()
        {
            WaitForText("$50/$100");
            Tap("HoldemCard/Play");
            // The server seats the guest before the table has its sitJoined; the user's own seat shows once it has.
            RunUntil(() => ScreenManagerShows("HoldemScreen") && Guest.roomId != StandIn.GameState.LobbyRoomId && GuestSeat != null && Find("MainPlayerChiclet") != null, 20f, "a seat at the table");
        }

        /// <summary>Runs real-time frames until the screen manager has loaded the screen and removed the one before.</summary>
        protected static void WaitForScreenLoaded(string screen)
        {
            RunUntil(() => ScreenManagerShows(screen), 20f, "the screen " + screen);
            EngineHost.RunFrame(1f / 30f);
        }

        /// <summary>
        /// The server deals these cards first in the next hand ("As" is the ace of spades, "Td"
        /// the ten of diamonds): two to each seat by seat number, then the board.
        /// </summary>
        protected static void StackNextDeck(params string[] cards)
        {
            Table.game.StackNextDeck(cards.Select(c => new StandIn.Sfx.Card
            {
                rank = "23456789TJQKA".IndexOf(c[0]) + 2,
                suit = "cdhs".IndexOf(c[1])
            }).ToArray());
        }

        /// <summary>The card the table shows under the object, as its rank and suit sprites ("Ace CornerSpade").</summary>
        protected static string CardShown(string anchor)
        {
            GameObject front = Find(anchor + "/PlayingCard(Clone)/Card Front");
            return front == null ? null : front.transform.Find("Front Rank").GetComponent<UISprite>().spriteName + " " + front.transform.Find("Front Suit").GetComponent<UISprite>().spriteName;
        }

        /// <summary>Waits for the user's turn as the table shows it (the call-out's prompt), then taps the button.</summary>
        protected static void ActOnTurn(string prompt, string button)
        {
            WaitForLabel(prompt);
            Tap(button);
        }

        /// <summary>Taps the active object once it is there, waiting at the player's pace.</summary>
        protected static new void Tap(string name)
        {
            RunUntil(() => Find(name) != null, 20f, "an object " + name);
            ProgramStartTestBase.Tap(name);
        }

        /// <summary>Taps the button whose label (or a label under it) shows the text, as a user taps what they read.</summary>
        protected static void TapText(string text)
        {
            WaitForLabel(text);
            UILabel label = UnityEngine.Object.FindObjectsOfType<UILabel>().First(l => l.gameObject.activeInHierarchy && l.text != null && l.text.Contains(text));
            Transform t = label.transform;
            while (t.GetComponent<Collider>() == null)
            {
                t = t.parent;
            }
            Assert.True(UICamera.Click(t.gameObject), "the button of \"" + text + "\" can't be tapped");
            EngineHost.RunFrame(1f / 30f);
        }

        /// <summary>Types the text on the on-screen keyboard the game opened and taps its done key.</summary>
        protected static void TypeOnKeyboard(string text)
        {
            Assert.True(EngineHost.Keyboard != null && EngineHost.Keyboard.active, "no keyboard is open");
            EngineHost.Keyboard.text = text;
            EngineHost.Keyboard.done = true;
        }

        private static bool ScreenManagerShows(string screen)
        {
            return Wellezo.Casino.Unity.UI.ScreenManager.instance.GetCurrentScreen() == screen && !Wellezo.Casino.Unity.UI.ScreenManager.instance.isScreenLoading;
        }
    }

    /// <summary>
    /// A second player at the guest's table, as another device's client: it logs in on the
    /// stand-in's SmartFox socket, joins and sits at the table and says lines in its chat.
    /// </summary>
    public sealed class OtherPlayer : IDisposable
    {
        private readonly TcpClient tcp;
        private readonly NetworkStream stream;
        public readonly StandIn.Player player;

        public OtherPlayer(StandIn.GameServerHost server, string name, int roomId)
        {
            player = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, name);
            tcp = new TcpClient("127.0.0.1", server.sfxPort);
            stream = tcp.GetStream();
            new System.Threading.Thread(() =>
            {
                byte[] buffer = new byte[4096];
                try
                {
                    while (stream.Read(buffer, 0, buffer.Length) > 0)
                    {
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            Send("<msg t='sys'><body action='login' r='0'><login z='TexasHoldemUp'><nick><![CDATA[" + player.zid + "]]></nick><pword><![CDATA[" + player.sfxHash + "]]></pword></login></body></msg>");
            Send(Xt(1, "texasLogin", "superJoin", "<var n='roomId' t='n'>" + roomId + "</var>"));
            Send(Xt(roomId, "gameRoom", "sit", "<var n='sit' t='n'>-1</var><var n='buyIn' t='n'>5000</var>"));
        }

        public void Say(string text, int roomId)
        {
            Send("<msg t='sys'><body action='pubMsg' r='" + roomId + "'><txt><![CDATA[" + text + "]]></txt></body></msg>");
        }

        private static string Xt(int room, string extension, string command, string parameters)
        {
            return "<msg t='xt'><body action='xtReq' r='" + room + "'><![CDATA[<dataObj><var n='name' t='s'>" + extension + "</var><var n='cmd' t='s'>" + command
                + "</var><obj t='o' o='param'>" + parameters + "</obj></dataObj>]]></body></msg>";
        }

        private void Send(string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message + "\0");
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            tcp.Close();
        }
    }
}
