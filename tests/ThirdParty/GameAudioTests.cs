using System;
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using UnityEngine;
using Wellezo.Poker.Slots.Common.UI;
using Xunit;

namespace Tests.ThirdParty
{
    /// <summary>
    /// J89: the PlayMaker audio actions silence and restore every sound group, and the game's
    /// scripts that play through MasterAudio (the slot reels) follow them.
    /// </summary>
    [Collection("Engine")]
    public class GameAudioTests : IDisposable
    {
        private const string StartSound = "thirdparty_reel_start";
        private const string SpinSound = "thirdparty_reel_spin";
        private const string StopSound = "thirdparty_reel_stop";

        public void Dispose()
        {
            MasterAudio.UnmuteEverything();
            MasterAudio.StopEverything();
            EngineHost.Reset();
        }

        private static bool Playing(string group)
        {
            return MasterAudio.GetGroupInfo(group).Variation.IsPlaying;
        }

        [Fact]
        public void ReelSoundsFollowTheEverythingMuteAndUnmuteActions()
        {
            ReelSoundHandler reel = new GameObject("Reel").AddComponent<ReelSoundHandler>();
            reel.spinStartSound = StartSound;
            reel.spinSpinningSound = SpinSound;
            reel.spinStopSound = StopSound;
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
    }
}
