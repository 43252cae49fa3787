using Wellezo.Casino;
using Wellezo.Poker.Features.PlayerPreferences;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Bonus
{
    /// <summary>
    /// J73: the player's audio and table options through PlayerPreferencesFeature, saved on the
    /// device and sent to the stand-in server (AJAX PlayerPreferencesStorage_Set) when the lever
    /// asks for it.
    /// </summary>
    public class PlayerPreferencesTests : BonusTestBase
    {
        private readonly bool previousSfx = DarkTonic.MasterAudio.MasterAudio.wellezo_sfxEnabled;
        private readonly bool previousMusic = DarkTonic.MasterAudio.MasterAudio.wellezo_musicEnabled;

        public override void Dispose()
        {
            DarkTonic.MasterAudio.MasterAudio.wellezo_sfxEnabled = previousSfx;
            DarkTonic.MasterAudio.MasterAudio.wellezo_musicEnabled = previousMusic;
            base.Dispose();
        }

        private bool ServerHas(string option, bool value)
        {
            lock (StandIn.GameState.instance.sync)
            {
                object stored;
                return player.preferences.TryGetValue(option, out stored) && Equals(stored, value);
            }
        }

        /// <summary>
        /// Turning sound off silences the audio at once, is kept for the next session and, once
        /// updated, is on the server; an update with nothing changed sends nothing.
        /// </summary>
        [Fact]
        public void ChangedOptionsAreKeptAndSyncedOnce()
        {
            LogInGuest();
            PlayerPreferencesFeature preferences = RequestFeature<PlayerPreferencesFeature>();
            Assert.NotNull(preferences);
            Assert.True(preferences.GetSoundFxSetting());

            preferences.SetSoundFxSetting(false);
            preferences.SetChatBubbleSetting(false);
            Assert.False(DarkTonic.MasterAudio.MasterAudio.wellezo_sfxEnabled);
            preferences.UpdateSettings();
            RunFramesUntil(() => ServerHas(PlayerPreferencesFeature.OptionSoundFX, false));
            Assert.True(ServerHas(PlayerPreferencesFeature.OptionChatBubble, false));
            Assert.True(ServerHas(PlayerPreferencesFeature.OptionMusic, true));
            UnityEngine.EngineHost.RunUntil(() => false, 1f);

            lock (StandIn.GameState.instance.sync)
            {
                player.preferences.Clear();
            }
            preferences.UpdateSettings();
            UnityEngine.EngineHost.RunUntil(() => player.preferences.Count > 0, 1f);
            Assert.Empty(player.preferences);

            CasinoApp.instance.features.ClearAllCached();
            DarkTonic.MasterAudio.MasterAudio.wellezo_sfxEnabled = true;
            PlayerPreferencesFeature nextSession = RequestFeature<PlayerPreferencesFeature>();
            Assert.False(nextSession.GetSoundFxSetting());
            Assert.False(nextSession.GetChatBubbleSetting());
            Assert.True(nextSession.GetMusicSetting());
            Assert.False(DarkTonic.MasterAudio.MasterAudio.wellezo_sfxEnabled);
        }
    }
}
