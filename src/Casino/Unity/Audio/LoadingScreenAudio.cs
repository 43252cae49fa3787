using UnityEngine;

using DarkTonic.MasterAudio;

using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Unity.Audio
{
    /// <summary>
    /// Quiets Master Audio sound groups while this object is enabled and restores them when it is
    /// disabled.
    /// </summary>
    public class LoadingScreenAudio : Behavior
    {
        public string preferenceSound = "SoundEnabled";
        public float sfxFadeTime = 0.5f;
        private bool sfxMuted = false;
        private float sfxLastPlayedBufferSecs = 5f;

        public void Awake()
        {
            AssertTrue(!string.IsNullOrEmpty(preferenceSound), "this.preferenceSound is null or empty", new [] {"LoadingScreen", "audio"});
            // Args that do not appear in the formatted text become tags. Here the text contains
            // the fade time, so the tags are "audio, LoadingScreen".
            AssertTrue(0f <= sfxFadeTime, "this.sfxFadeTime={0} is > 0", sfxFadeTime, "audio", "LoadingScreen");
        }

        // Unity lifecycle method, called by Unity when the script object becomes active.
        public void OnEnable()
        {
            MuteSoundGroups(true);
        }

        // Unity lifecycle method, called by Unity when the object that the script script
        // is attached to becomes inactive.
        public void OnDisable()
        {
            MuteSoundGroups(false);
        }

        private void MuteSoundGroups(bool mute)
        {
            // Bail if the current state already matches the request.
            if (mute == sfxMuted)
            {
                return;
            }

            // The requested state is recorded even when sound is disabled, so a later opposite
            // call still gets past the check above.
            sfxMuted = mute;

            // Bail immediately if the sound preference is disabled.
            var localStorage = LocalStorage.instance;

            var preferenceSoundEnabled = localStorage.GetBool(preferenceSound);

            if (false == preferenceSoundEnabled)
            {
                return;
            }

            // When muting, fade out sound groups that played recently and mute the others.
            // When unmuting, unmute every group and restore its full volume.
            var soundGroups = MasterAudio.RuntimeSoundGroupNames;
            if (null == soundGroups)
            {
                return;
            }

            foreach(var soundGroup in soundGroups)
            {
                if (true == mute)
                {
                    var groupInfo = MasterAudio.GetGroupInfo(soundGroup);

                    // Groups played within the last 5 seconds fade to 0 over sfxFadeTime so a
                    // playing sound tails off. Groups idle for longer are muted at once.
                    if ((sfxLastPlayedBufferSecs) > (Time.time - groupInfo.LastTimePlayed))
                    {
                        // A per-iteration copy, so each fade callback names its own group.
                        string tempGroup = soundGroup;
                        MasterAudio.FadeSoundGroupToVolume(soundGroup, 0.0f, sfxFadeTime, () => {
                            // Restore the volume if the groups were unmuted during the fade
                            if (false == sfxMuted)
                            {
                                MasterAudio.SetGroupVolume(tempGroup, 1.0f);
                            }
                        });
                    }
                    else
                    {
                        // Mute sounds that haven't been played recently
                        MasterAudio.MuteGroup(soundGroup);
                    }
                }
                else
                {
                    MasterAudio.UnmuteGroup(soundGroup);

                    // Faded groups are left at volume 0, so unmuting alone would keep them silent.
                    if (1.0f > MasterAudio.GetGroupVolume(soundGroup))
                    {
                        MasterAudio.SetGroupVolume(soundGroup, 1.0f);
                    }
                }
            }
        }
    }
}
