using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Chat;
using Wellezo.Poker.Unity.Table.PlayerChiclet;
using Xunit;

namespace Tests.TablePlay
{
    /// <summary>
    /// J35-J37 at the table's chat button: a macro and a typed line go to the table, the lines
    /// of the table show under their senders' names and in a bubble over their seats, the quick
    /// chat after a hand sends its macro, and a player muted on this device is not heard.
    /// </summary>
    public class TableChatTests : TableStartTestBase
    {
        private static void OpenChat()
        {
            Tap("ChatWindowButton");
            WaitFor("ChatWindowAnchor/ChatWindowPopup(Clone)/PlayerChat");
        }

        /// <summary>The text of the chat bubble over the chiclet ("MainPlayerChiclet", "PlayerChiclet"), null while none shows.</summary>
        private static string Bubble(string chiclet)
        {
            GameObject text = Find(chiclet + "/SpeechBubble/Bubble/Text");
            return text == null ? null : text.GetComponent<UILabel>().text;
        }

        /// <summary>Waits until Bob sits and his seat shows him (three seats with chat bubbles).</summary>
        private static void WaitForSeat(OtherPlayer bob)
        {
            RunUntil(() => Table.seats.Any(s => s.zid == bob.player.zid) && UnityEngine.Object.FindObjectsOfType<SpeechBubble>().Length == 3, 10f, "Bob's seat");
            RunFor(0.5f);
        }

        [Fact]
        public void ChatWindowSendsAMacroAndATypedLine()
        {
            PlayNow();
            OpenChat();
            Tap("MacrosTab");
            TapText("Nice hand!");
            RunUntil(() => Find("ChatWindowPopup(Clone)") == null, 5f, "the window closing");

            OpenChat();
            Tap("KeyboardButton");
            TypeOnKeyboard("See you <at> the river");
            RunUntil(() => Find("ChatWindowPopup(Clone)") == null, 5f, "the window closing");

            // The table sends both lines back; the window shows them under the player's name.
            OpenChat();
            WaitForLabel("Nice hand!");
            WaitForLabel("See you <at> the river");
            Assert.Contains(Labels(), l => l.Contains(Guest.fullName) && l.Contains("Nice hand!"));
            Assert.Equal("See you <at> the river", Bubble("MainPlayerChiclet"));

            // The guest closes the window and folds; once the hand ends the quick chat offers its macros.
            Tap("ChatWindowButton");
            RunUntil(() => Find("ChatWindowPopup(Clone)") == null, 5f, "the window closing");
            RunUntil(() => Labels().Contains("Call $50 or raise") || Labels().Contains("Check or bet"), 20f, "the guest's turn");
            Tap("FoldButton");
            RunUntil(() => Find("SideQuickChatModal(Clone)/Macros") != null, 10f, "the quick chat");
            TapText("Good luck");
            RunUntil(() => Bubble("MainPlayerChiclet") == "Good luck", 5f, "the quick chat's line over the guest's seat");
        }

        /// <summary>The guest leaves the app while typing a line, comes back, opens the keyboard again and finishes it.</summary>
        [Fact]
        public void ALineTypedAcrossAPauseIsSent()
        {
            PlayNow();
            OpenChat();
            Tap("KeyboardButton");
            EngineHost.Keyboard.text = "Back in a minute";
            EngineHost.SendToAll("OnApplicationPause", true);
            EngineHost.SendToAll("OnApplicationPause", false);
            Assert.NotNull(Find("ChatWindowPopup(Clone)"));
            Tap("KeyboardButton");
            TypeOnKeyboard("Back in a minute");
            RunUntil(() => Bubble("MainPlayerChiclet") == "Back in a minute", 5f, "the line over the guest's seat");
        }

        [Fact]
        public void ChatWindowShowsTheLinesOfTheTable()
        {
            PlayNow();
            using (OtherPlayer bob = new OtherPlayer(server, "Bob", Table.id))
            {
                WaitForSeat(bob);
                bob.Say("Good luck &amp; have fun", Table.id);
                RunUntil(() => Bubble("PlayerChiclet") == "Good luck & have fun", 5f, "Bob's line over his seat");
                bob.Say(">Be nice", Table.id);
                OpenChat();
                WaitForLabel("Good luck & have fun");
                Assert.Contains(Labels(), l => l.Contains(bob.player.fullName) && l.Contains("Good luck & have fun"));
                // A moderator's line loses its mark.
                WaitForLabel("Be nice");
                Assert.DoesNotContain(Labels(), l => l.Contains(">Be nice"));
            }
        }

        /// <summary>
        /// No control of the game mutes a player (SmartfoxChat.MuteUser has no caller), so the
        /// test mutes Bob through it, as an earlier session on this device would have.
        /// </summary>
        [Fact]
        public void LinesOfAMutedPlayerAreLeftOut()
        {
            PlayNow();
            using (OtherPlayer bob = new OtherPlayer(server, "Bob", Table.id))
            {
                WaitForSeat(bob);
                CasinoApp.instance.features.GetCached<SmartfoxChat>().MuteUser(bob.player.zid);
                bob.Say("You can't hear me", Table.id);
                RunFor(1f);
                OpenChat();
                Tap("MacrosTab");
                TapText("Thanks!");
                OpenChat();
                WaitForLabel("Thanks!");
                Assert.DoesNotContain(Labels(), l => l.Contains("You can't hear me"));
                Assert.Null(Bubble("PlayerChiclet"));
            }
        }
    }
}
