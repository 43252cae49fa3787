using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Chat;
using Wellezo.Casino.Config;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Smartfox;
using Wellezo.Poker;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.UI.Chat;
using Wellezo.Poker.UI.Screens;
using Xunit;
using Request = Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Response = Wellezo.Casino.Platform.SmartFox.Packets.Response;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J35-J37: the table chat window of the table screen, with another player at the table.
    /// </summary>
    public class TableChatTests : SocialTestBase
    {
        private readonly Heard bobHeard = new Heard();
        private StandIn.Player bob;
        private SmartfoxSession bobSession;

        /// <summary>
        /// The player and Bob at one table, Bob seated.
        /// </summary>
        private void AtTableWithBob()
        {
            // The table feature's switch, as the table screen's levers give it.
            CasinoApp.instance.levers.Set(PokerTableFeature.Name, true);
            EnterLobby();
            bob = NewAccount("Bob");
            bobSession = Online(bob, bobHeard);
            session.JoinRoom(5, 50, 100, "normal");
            RunFramesUntil(() => session.roomId != PokerSession.LobbyRoomId);
            Request.SuperJoin join = new Request.SuperJoin();
            join.roomToJoin = session.roomId;
            bobSession.SendMessage(join);
            RunFramesUntil(() => bobHeard.All<Response.JoinOk>().Exists(j => j.roomId == session.roomId));
            Request.Sit sit = new Request.Sit();
            sit.seatNumber = -1;
            sit.buyInAmount = 5000;
            bobSession.SendMessage(sit);
            RunFramesUntil(() =>
            {
                PokerTableFeature table = CasinoApp.instance.features.GetCached<PokerTableFeature>();
                return table != null && table.table != null && table.table.GetPlayerByZid(bob.zid) != null;
            });
        }

        /// <summary>
        /// The table screen's chat button, its window anchor as the screen holds it.
        /// </summary>
        private ChatWindowButton ChatButton()
        {
            OpenPopupContext("HoldemScreen");
            GameObject go = new GameObject("ChatWindowButton");
            go.AddComponent<BoxCollider>();
            GameObject anchor = new GameObject("ChatAnchor");
            anchor.transform.parent = go.transform;
            ChatWindowButton button = go.AddComponent<ChatWindowButton>();
            button.windowAnchor = anchor;
            RunFramesUntil(() => button.sfxChat != null);
            return button;
        }

        private static PlayerChatWindow OpenWindow(ChatWindowButton button)
        {
            Assert.True(UICamera.Click(button.gameObject));
            PlayerChatWindow window = null;
            RunFramesUntil(() => (window = button.windowAnchor.GetComponentInChildren<PlayerChatWindow>()) != null && window.sfxChat != null);
            return window;
        }

        private static List<string> Lines(PlayerChatWindow window)
        {
            List<string> lines = new List<string>();
            foreach (ChatGridItem item in window.transform.Find("PlayerChat/Messages").GetComponentsInChildren<ChatGridItem>())
            {
                lines.Add(item.GetComponentInChildren<UILabel>().text);
            }
            return lines;
        }

        private Response.PubMessage BobHears(string text)
        {
            RunFramesUntil(() => bobHeard.All<Response.PubMessage>().Exists(m => m.message == text));
            return bobHeard.All<Response.PubMessage>().Find(m => m.message == text);
        }

        private void BobSays(string text)
        {
            Request.PubMessage message = new Request.PubMessage();
            message.message = text;
            bobSession.SendMessage(message);
        }

        /// <summary>
        /// J35: the chat button opens the window; a macro of the server's list and a typed line go
        /// to the table (escaped on the way), and the window closes after each send.
        /// </summary>
        [Fact]
        public void ChatWindowSendsMacrosAndTypedLinesToTheTable()
        {
            AtTableWithBob();
            ChatWindowButton button = ChatButton();

            PlayerChatWindow window = OpenWindow(button);
            Assert.True(UICamera.Click(window.transform.Find("MacrosTab").gameObject));
            ChatMacro[] macros = window.transform.Find("Macros").GetComponentsInChildren<ChatMacro>();
            Assert.Equal(button.sfxChat.chatMacros.Count, macros.Length);
            Assert.Equal("Nice hand!", macros[0].macroLabel.text);
            Assert.True(UICamera.Click(macros[0].gameObject));
            BobHears("Nice hand!");
            RunFramesUntil(() => window == null);

            window = OpenWindow(button);
            ChatKeyboardController keyboard = window.GetComponent<ChatKeyboardController>();
            Assert.True(UICamera.Click(window.transform.Find("KeyboardButton").gameObject));
            keyboard.activeKeyboard.text = "A<b & \"c\"";
            keyboard.activeKeyboard.done = true;
            Response.PubMessage heard = BobHears("A&lt;b &amp; &quot;c&quot;");
            Assert.Equal(session.roomId, heard.roomId);
            RunFramesUntil(() => window == null);
        }

        /// <summary>
        /// J36: lines of the table show in the open window under the sender's name, decoded; a
        /// moderator line loses its mark; lines said while the window was closed fill it when it
        /// opens.
        /// </summary>
        [Fact]
        public void ChatWindowShowsTheLinesOfTheTable()
        {
            AtTableWithBob();
            ChatWindowButton button = ChatButton();
            BobSays("early &amp; first");
            PlayerChatWindow window = null;
            RunFramesUntil(() => bobHeard.All<Response.PubMessage>().Count == 1);

            window = OpenWindow(button);
            Assert.Single(Lines(window));
            Assert.Contains("Bob", Lines(window)[0]);
            Assert.EndsWith("early & first", Lines(window)[0]);

            // A moderator's line carries a bare '>' mark (a player's typed '>' arrives escaped).
            BobSays(">Be nice");
            RunFramesUntil(() => Lines(window).Count == 2);
            Assert.EndsWith("   Be nice", Lines(window)[1]);
        }

        /// <summary>
        /// J37: a muted player's lines are left out of the window, on this device for this user
        /// (kept in local storage), until unmuted.
        /// </summary>
        [Fact]
        public void MutedPlayersLinesAreLeftOut()
        {
            AtTableWithBob();
            ChatWindowButton button = ChatButton();
            PlayerChatWindow window = OpenWindow(button);
            button.sfxChat.MuteUser(bob.zid);
            Assert.True(button.sfxChat.IsUserMuted(bob.zid));
            Assert.Contains(bob.zid, LocalStorage.instance.GetStringForUser("SmartfoxChat_MutedUsers", null));

            BobSays("muted line");
            BobHears("muted line");
            button.sfxChat.UnmuteUser(bob.zid);
            BobSays("heard line");
            RunFramesUntil(() => Lines(window).Count == 1);
            Assert.EndsWith("heard line", Lines(window)[0]);
        }
    }
}
