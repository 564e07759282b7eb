// Stand-in for Unity's ParticleSystem (the legacy API the game's files use): play state, emitted
// particles that move and age on the simulated clock, SetParticles/GetParticles; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float size { get; set; }
            public float rotation { get; set; }
            public Color32 color { get; set; }
            public float lifetime { get; set; }
            public float startLifetime { get; set; }
        }

        private readonly List<Particle> m_particles = new List<Particle>();
        private bool m_playing;
        private bool m_paused;
        private bool m_awake;

        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public float startSpeed { get; set; } = 5f;
        public float emissionRate { get; set; } = 10f;
        public bool playOnAwake { get; set; } = true;
        public int maxParticles { get; set; } = 1000;

        public bool isPlaying { get { return m_playing && !m_paused; } }
        public bool isPaused { get { return m_paused; } }
        public int particleCount { get { return m_particles.Count; } }

        public void Play()
        {
            m_playing = true;
            m_paused = false;
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
        }

        public void Pause()
        {
            m_paused = true;
        }

        public void Clear()
        {
            m_particles.Clear();
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Vector3 dir = Random.insideUnitSphere.normalized;
                Emit(transform.position, dir * startSpeed, startSize, startLifetime, startColor);
            }
        }

        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
        {
            if (m_particles.Count < maxParticles)
            {
                m_particles.Add(new Particle { position = position, velocity = velocity, size = size, lifetime = lifetime, startLifetime = lifetime, color = color });
            }
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++)
            {
                m_particles.Add(particles[i]);
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = System.Math.Min(particles.Length, m_particles.Count);
            m_particles.CopyTo(0, particles, 0, n);
            return n;
        }

        private void Awake()
        {
            if (!m_awake)
            {
                m_awake = true;
                m_playing = m_playing || playOnAwake;
            }
        }

        /// <summary>
        /// Particles age and move, but none are made from emissionRate. Unlike Unity, a playing
        /// system gains particles only through Emit.
        /// </summary>
        private void Update()
        {
            if (m_paused)
            {
                return;
            }
            float dt = Time.deltaTime;
            for (int i = m_particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_particles[i];
                p.lifetime -= dt;
                if (p.lifetime <= 0f)
                {
                    m_particles.RemoveAt(i);
                    continue;
                }
                p.position += p.velocity * dt;
                m_particles[i] = p;
            }
        }
    }
}
