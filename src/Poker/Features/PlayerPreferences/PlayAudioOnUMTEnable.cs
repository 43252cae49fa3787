/*
 * Plays a configured audio clip whenever this component is enabled, but only if the player's sound
 * effects setting is on. When the player preferences feature cannot be found, it logs a warning
 * and returns without touching the audio source.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Features.PlayerPreferences
{
    [RequireComponent(typeof(AudioSource))]
    public class PlayAudioOnUMTEnable : Behavior
    {
        [RequireField, SerializeField]
        AudioClip audioClip;

        [RequireField, SerializeField]
        AudioSource audioSource;

        void OnEnable()
        {
            PlayerPreferencesFeature playerPreferencesFeature = PokerApp.instance.features.GetCached<PlayerPreferencesFeature>() as PlayerPreferencesFeature;

            if (playerPreferencesFeature == null)
            {
                Singleton<Log>.instance.Warning("PlayerPreferencesFeature feature is not available.", new object[] { "Feature", "AudioContext" });
                return;
            }

            // The clip is assigned before the setting check, so the source holds it even when
            // sound effects are off and nothing plays.
            audioSource.clip = audioClip;

            if (playerPreferencesFeature.GetSoundFxSetting())
            {
                audioSource.Play();
            }
        }
    }
}
