// Stand-in for UnityEngine.ParticleSystem: no particles are simulated; it keeps whether it plays
// and emits, its start rotation and how many particles it was asked to emit, and reports them back.

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool enableEmission { get; set; } = true;

        /// <summary>Start rotation of new particles, in radians.</summary>
        public float startRotation { get; set; }

        /// <summary>Particles asked for through Emit so far.</summary>
        public int emitted { get; private set; }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren)) system.isPlaying = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren)) system.isPlaying = false;
        }

        public void Emit(int count)
        {
            if (count > 0) emitted += count;
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
        }
    }
}
