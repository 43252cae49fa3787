using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Chat;
using Xunit;

namespace Tests.TablePlay
{
    /// <summary>
    /// J35-J37 at the table's chat button: a macro and a typed line go to the table, the lines
    /// of the table show under their senders' names, and a player muted on this device is not
    /// heard.
    /// </summary>
    public class TableChatTests : TableStartTestBase
    {
        private static void OpenChat()
        {
            Tap("ChatWindowButton");
            WaitFor("ChatWindowAnchor/ChatWindowPopup(Clone)/PlayerChat");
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
        }

        [Fact]
        public void ChatWindowShowsTheLinesOfTheTable()
        {
            PlayNow();
            using (OtherPlayer bob = new OtherPlayer(server, "Bob", Table.id))
            {
                RunUntil(() => Table.seats.Any(s => s.zid == bob.player.zid), 10f, "Bob's seat");
                bob.Say("Good luck &amp; have fun", Table.id);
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
                RunUntil(() => Table.seats.Any(s => s.zid == bob.player.zid), 10f, "Bob's seat");
                CasinoApp.instance.features.GetCached<SmartfoxChat>().MuteUser(bob.player.zid);
                bob.Say("You can't hear me", Table.id);
                RunFor(1f);
                OpenChat();
                Tap("MacrosTab");
                TapText("Thanks!");
                OpenChat();
                WaitForLabel("Thanks!");
                Assert.DoesNotContain(Labels(), l => l.Contains("You can't hear me"));
            }
        }
    }
}
