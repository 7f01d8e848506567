// Stand-in for the Unity engine: particle systems and the legacy emitter (held: nothing is emitted or simulated).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [System.NonSerialized] Particle[] particles = new Particle[0];

        public float startSpeed = 5f, time;
        public Color startColor = Color.white;
        public bool isPlaying { get { return false; } }
        public int particleCount { get { return particles.Length; } }
        public int safeCollisionEventSize { get { return 0; } }

        /// <summary>
        /// Play, Simulate and each Emit do nothing here, so isPlaying stays false and only
        /// SetParticles adds particles; in Unity, Play starts emission and Emit creates particles
        /// at once.
        /// </summary>
        public void Play(bool withChildren = true) { }
        public void Stop(bool withChildren = true) { }
        public void Clear(bool withChildren = true) { particles = new Particle[0]; }
        public void Simulate(float t, bool withChildren, bool restart) { }
        public void Emit(int count) { }
        public void Emit(Particle particle) { }
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) { }
        public int GetParticles(Particle[] output)
        {
            int n = System.Math.Min(output.Length, particles.Length);
            System.Array.Copy(particles, output, n);
            return n;
        }
        public void SetParticles(Particle[] input, int size) { particles = new Particle[size]; System.Array.Copy(input, particles, size); }
        public int GetCollisionEvents(GameObject go, CollisionEvent[] collisionEvents) { return 0; }

        public struct Particle
        {
            public Vector3 position, velocity;
            public float lifetime, startLifetime, size, rotation, angularVelocity;
            public Color32 color;
            public uint randomSeed;
        }

        public struct CollisionEvent { }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }
}
