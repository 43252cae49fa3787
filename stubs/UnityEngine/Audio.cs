// Stands in for the Unity engine's audio: AudioSource and AudioClip hold their fields; no sound
// plays, so a played source reports itself done at once.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;

        public bool isPlaying
        {
            get { return false; }
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }

    }
}
