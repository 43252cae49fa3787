// Stands in for the Unity engine's ParticleSystem: holds its settings; no particles are made, so a
// played system is done at once (isPlaying and IsAlive false).
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public float duration = 5f;
        public bool loop = true;
        public Color startColor = Color.white;
        public float startSize = 1f;
        public float startSpeed = 5f;
        public float startLifetime = 5f;
        public float playbackSpeed = 1f;
        public bool playOnAwake = true;
        [SerializeField]
        bool emissionEnabled = true;

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public bool isPlaying
        {
            get { return false; }
        }

        public bool isStopped
        {
            get { return true; }
        }

        public int particleCount
        {
            get { return 0; }
        }

        public void Play()
        {
        }

        public void Play(bool withChildren)
        {
        }

        public void Stop()
        {
        }

        public void Stop(bool withChildren)
        {
        }

        public void Pause()
        {
        }

        public void Clear()
        {
        }

        public void Clear(bool withChildren)
        {
        }

        public void Simulate(float t)
        {
        }

        public bool IsAlive()
        {
            return false;
        }

        public bool IsAlive(bool withChildren)
        {
            return false;
        }
    }
}
