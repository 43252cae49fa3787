using DarkTonic.MasterAudio;
using Xunit;

namespace Tests.Settings
{
    /// <summary>
    /// J73: a preference toggle of the settings menu silences the sound at once and the choice is
    /// kept on the server (PlayerPreferencesStorage_Set); the others stay on.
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
        public void TurningSoundOffIsKeptOnTheServer()
        {
            OpenSettings();
            Tap("SoundToggle");

            Assert.False(MasterAudio.wellezo_sfxEnabled);
            WaitForServer(() => Account().preferences.TryGetValue("sfx", out object sfx) && Equals(sfx, false), "the sound setting was not stored");
            Assert.Equal(true, Account().preferences["m"]);
        }
    }
}
