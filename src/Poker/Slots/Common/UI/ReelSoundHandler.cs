/*
 * Plays MasterAudio sounds by name for the start and stop of a reel spin; a null or empty name
 * skips that sound. PlayReelSound fires the start sound and the spinning sound together.
 * StopReelSound stops every playing instance of the spinning sound, then plays the stop sound.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using DarkTonic.MasterAudio;

using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class ReelSoundHandler : Behavior
    {
        public ReelSoundHandler()
        {
        }

        /// <summary>
        /// All three names are set in the inspector and passed straight to MasterAudio.
        /// </summary>
        public string spinStartSound;
        public string spinSpinningSound;
        public string spinStopSound;

        public void PlayReelSound()
        {
            // Play reel start sound Once!!
            if (!string.IsNullOrEmpty(spinStartSound))
            {
                MasterAudio.PlaySound(spinStartSound);
            }
            
            // Play Constant spin sound when reel is spinning
            if (!string.IsNullOrEmpty(spinSpinningSound))
            {
                MasterAudio.PlaySound(spinSpinningSound);
            }
        }

        public void StopReelSound()
        {
            // Stop the reel spin sound
            if (!string.IsNullOrEmpty(spinSpinningSound))
            {
                // Stops every playing instance of the spinning sound, not just the most recent
                // one.
                MasterAudio.StopAllOfSound(spinSpinningSound);
            }

            // Play Reel stop sound once.
            if (!string.IsNullOrEmpty(spinStopSound))
            {
                MasterAudio.PlaySound(spinStopSound);
            }
        }
    }
}
