using System;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

namespace Tests.Settings
{
    /// <summary>
    /// J73: a preference toggle of the settings menu silences the sound at once and the choice is
    /// kept on the server (PlayerPreferencesStorage_Set); the others stay on. At the table, quick
    /// chat switched off offers no macros after a hand while chat bubbles still show, and chat
    /// bubbles switched off show none.
    /// </summary>
    public class PreferencesTests : SettingsTestBase
    {
        private readonly bool previousSfx = MasterAudio.wellezo_sfxEnabled;

        public override void Dispose()
        {
            MasterAudio.wellezo_sfxEnabled = previousSfx;
            base.Dispose();
        }

        [Fact]
        public void PreferenceTogglesAreKeptAndRuleTheTable()
        {
            OpenSettings();
            Tap("SoundToggle");

            Assert.False(MasterAudio.wellezo_sfxEnabled);
            WaitForServer(() => Account().preferences.TryGetValue("sfx", out object sfx) && Equals(sfx, false), "the sound setting was not stored");
            Assert.Equal(true, Account().preferences["m"]);

            Tap("QuickChatToggle");
            WaitForServer(() => Account().preferences.TryGetValue("tqc", out object tqc) && Equals(tqc, false), "the quick chat setting was not stored");
            Tap("MainPanel/CloseButton");
            SayAtTheTable("Nice hand!");
            AtTable(() => Bubble() == "Nice hand!", "the line over the guest's seat");
            AtTable(() => Labels().Contains("Call $50 or raise") || Labels().Contains("Check or bet"), "the guest's turn");
            Tap("FoldButton");
            AtTable(() => Find("WinnerBanner") != null, "the hand's end");
            EngineHost.RunUntil(() => false, 1f, 0.001f);
            Assert.Null(Find("SideQuickChatModal(Clone)"));

            Tap("TableBackButton");
            Tap("00_RTLMenuButton");
            WaitForScreen("LobbyScreen");
            CloseWelcome();
            ShowSettings();
            Tap("ChatBubblesToggle");
            WaitForServer(() => Account().preferences.TryGetValue("c", out object c) && Equals(c, false), "the chat bubble setting was not stored");
            Tap("MainPanel/CloseButton");
            SayAtTheTable("Thanks!");
            AtTable(() => Find("ChatWindowPopup(Clone)") == null, "the chat window closing");
            Tap("ChatWindowButton");
            AtTable(() => Labels().Exists(l => l.Contains(Account().fullName) && l.Contains("Thanks!")), "the line in the chat window");
            Assert.Null(Bubble());
        }

        /// <summary>Plays Hold'em from the lobby and says the macro through the table's chat window.</summary>
        private static void SayAtTheTable(string macro)
        {
            WaitForText("$50/$100");
            Tap("HoldemCard/Play");
            WaitForScreen("HoldemScreen");
            AtTable(() => Find("MainPlayerChiclet/SpeechBubble") != null, "the guest's seat");
            Tap("ChatWindowButton");
            Tap("MacrosTab");
            AtTable(() => Labels().Contains(macro), "the macros");
            UILabel label = UnityEngine.Object.FindObjectsOfType<UILabel>().First(l => l.gameObject.activeInHierarchy && l.text == macro);
            Assert.True(UICamera.Click(label.transform.parent.gameObject), "the macro can't be tapped");
        }

        /// <summary>The text of the chat bubble over the guest's seat, null while none shows.</summary>
        private static string Bubble()
        {
            GameObject text = Find("MainPlayerChiclet/SpeechBubble/Bubble/Text");
            return text == null ? null : text.GetComponent<UILabel>().text;
        }

        /// <summary>Runs frames in short steps, so that the table's clocks keep pace with the server's, until the condition holds.</summary>
        private static void AtTable(Func<bool> done, string what)
        {
            Assert.True(EngineHost.RunUntil(done, 20f, 0.001f), what + " not met; labels: " + string.Join(" | ", Labels()));
        }
    }
}
