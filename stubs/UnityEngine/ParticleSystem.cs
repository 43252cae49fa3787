// Stands in for the Unity engine's ParticleSystem: holds its settings; no particles are made, so a
// played system is done at once (isPlaying and IsAlive false).
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public float duration = 5f;
        public Color startColor = Color.white;
        [SerializeField]
        bool emissionEnabled = true;

        /// <summary>The emission settings, a view onto the system's own (as in the engine).</summary>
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

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void Clear()
        {
        }

        public bool IsAlive()
        {
            return false;
        }
    }
}
