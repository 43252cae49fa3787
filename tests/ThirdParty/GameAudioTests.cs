using System;
using System.IO;
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using UnityEngine;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Audio;
using Wellezo.Poker.Slots.Common.UI;
using Xunit;

namespace Tests.ThirdParty
{
    /// <summary>
    /// The game's sound control through MasterAudio: the PlayMaker audio actions (J89) and the
    /// loading screen's quieting of sound groups, heard through the slot reels' sounds.
    /// </summary>
    [Collection("Engine")]
    public class GameAudioTests : IDisposable
    {
        private const string StartSound = "thirdparty_reel_start";
        private const string SpinSound = "thirdparty_reel_spin";
        private const string StopSound = "thirdparty_reel_stop";

        private readonly ILocalStorage previousStorage;
        private readonly string previousDataPath;
        private readonly string dataPath;
        private readonly ReelSoundHandler reel;

        public GameAudioTests()
        {
            EngineHost.Reset();
            previousDataPath = EngineHost.DataPath;
            dataPath = Path.Combine(Path.GetTempPath(), "thirdparty-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            EngineHost.DataPath = dataPath;
            previousStorage = LocalStorage.IsInstanceValid() ? LocalStorage.instance : null;
            LocalStorage.instance = new PlayerPrefsStorage();

            reel = new GameObject("Reel").AddComponent<ReelSoundHandler>();
            reel.spinStartSound = StartSound;
            reel.spinSpinningSound = SpinSound;
            reel.spinStopSound = StopSound;
        }

        public void Dispose()
        {
            MasterAudio.UnmuteEverything();
            MasterAudio.StopEverything();
            LocalStorage.instance = previousStorage;
            EngineHost.Reset();
            EngineHost.DataPath = previousDataPath;
            try
            {
                Directory.Delete(dataPath, true);
            }
            catch (IOException)
            {
            }
        }

        private static bool Playing(string group)
        {
            return MasterAudio.GetGroupInfo(group).Variation.IsPlaying;
        }

        [Fact]
        public void ReelSoundsFollowTheEverythingMuteAndUnmuteActions()
        {
            reel.PlayReelSound();
            reel.StopReelSound();
            MasterAudio.StopEverything();

            FsmState quiet = new FsmState("Quiet");
            quiet.actions.Add(new MasterAudioEverythingMute());
            quiet.transitions.Add(new FsmTransition("SoundOn", "Loud"));
            FsmState loud = new FsmState("Loud");
            loud.actions.Add(new MasterAudioEverythingUnmute());
            PlayMakerFSM fsm = new GameObject("Audio").AddComponent<PlayMakerFSM>();
            fsm.Fsm.states.Add(quiet);
            fsm.Fsm.states.Add(loud);
            fsm.Fsm.startState = "Quiet";
            EngineHost.RunFrame(0.1f);

            reel.PlayReelSound();
            Assert.False(Playing(StartSound));
            Assert.False(Playing(SpinSound));

            fsm.SendEvent("SoundOn");
            reel.PlayReelSound();
            Assert.True(Playing(StartSound));
            Assert.True(Playing(SpinSound));

            // Stopping the reel ends the spinning loop and plays the stop sound.
            reel.StopReelSound();
            Assert.False(Playing(SpinSound));
            Assert.True(Playing(StopSound));
        }

        [Fact]
        public void LoadingScreenFadesRecentSoundsMutesIdleOnesAndRestoresThemWhenItCloses()
        {
            LocalStorage.instance.SetBool("SoundEnabled", true);
            reel.PlayReelSound();
            EngineHost.RunFrame(6f);
            // The stop sound has just played; the start and spin sounds played 6 seconds ago.
            reel.StopReelSound();
            MasterAudio.StopEverything();

            GameObject loading = new GameObject("Loading");
            loading.AddComponent<LoadingScreenAudio>();
            Assert.True(MasterAudio.GetGroupInfo(StartSound).IsMuted);
            Assert.False(MasterAudio.GetGroupInfo(StopSound).IsMuted);
            for (int i = 0; i < 6; i++)
            {
                EngineHost.RunFrame(0.1f);
            }
            Assert.Equal(0f, MasterAudio.GetGroupVolume(StopSound));

            reel.PlayReelSound();
            Assert.False(Playing(StartSound));

            loading.SetActive(false);
            Assert.False(MasterAudio.GetGroupInfo(StartSound).IsMuted);
            Assert.Equal(1f, MasterAudio.GetGroupVolume(StopSound));
            reel.PlayReelSound();
            Assert.True(Playing(StartSound));
        }
    }
}
