// Stand-in for the MasterAudio sound library (DarkTonic.MasterAudio.SoundGroupVariation): the voice
// of a sound group that plays its sound. Silent: it keeps whether it plays, is paused, and its
// volume.
namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation
    {
        public bool IsPlaying { get; private set; }

        public bool IsPaused { get; private set; }

        public float VarAudioVolume { get; private set; }

        /// <summary>
        /// Moves this voice's volume to newVolume over fadeTime.
        /// </summary>
        public void FadeToVolume(float newVolume, float fadeTime)
        {
            FadeToVolume(newVolume, fadeTime, null);
        }

        internal void FadeToVolume(float newVolume, float fadeTime, System.Action onDone)
        {
            MasterAudio.StartFade(new MasterAudio.VolumeFade(() => VarAudioVolume, v => VarAudioVolume = v, newVolume, fadeTime, onDone, this));
        }

        internal void Play(float volume)
        {
            MasterAudio.StopFades(this);
            VarAudioVolume = volume;
            IsPlaying = true;
            IsPaused = false;
        }

        internal void Stop()
        {
            MasterAudio.StopFades(this);
            IsPlaying = false;
            IsPaused = false;
        }

        internal void Pause()
        {
            if (IsPlaying)
            {
                IsPaused = true;
            }
        }

        internal void Unpause()
        {
            IsPaused = false;
        }
    }
}
