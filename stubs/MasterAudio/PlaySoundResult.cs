// Stand-in for the MasterAudio sound library (DarkTonic.MasterAudio.PlaySoundResult): what
// MasterAudio.PlaySound answers.
namespace DarkTonic.MasterAudio
{
    public class PlaySoundResult
    {
        internal PlaySoundResult(SoundGroupVariation actingVariation)
        {
            ActingVariation = actingVariation;
        }

        /// <summary>
        /// The voice that plays the sound; null when nothing played.
        /// </summary>
        public SoundGroupVariation ActingVariation { get; private set; }
    }
}
