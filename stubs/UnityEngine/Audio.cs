// Stands in for the Unity engine's audio: AudioSource and AudioClip hold their fields; no sound
// plays, so a played source reports itself done at once.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length;
        public int frequency = 44100;
        public int channels = 2;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float time;

        public bool isPlaying
        {
            get { return false; }
        }

        public void Play()
        {
        }

        public void Play(ulong delay)
        {
        }

        public void PlayDelayed(float delay)
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
        }

        public void Pause()
        {
        }

        public void UnPause()
        {
        }
    }
}
