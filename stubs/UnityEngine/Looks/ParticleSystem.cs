// Stand-in for the Unity engine (UnityEngine): ParticleSystem. Nothing is simulated or drawn: the system
// keeps its settings, its play flag and the particles handed to it by SetParticles.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            Vector3 m_Position;
            Color32 m_Color;
            float m_Size;

            public Vector3 position { get { return m_Position; } set { m_Position = value; } }
            public Color32 color { get { return m_Color; } set { m_Color = value; } }
            public float size { get { return m_Size; } set { m_Size = value; } }
        }

        public struct MinMaxCurve
        {
            float m_ConstantMax;

            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
        }

        // The modules are views of their system, as in Unity: setting a value on a copy sets the system.
        public struct VelocityOverLifetimeModule
        {
            internal ParticleSystem m_System;

            public MinMaxCurve x { get { return m_System.m_VelocityX; } set { m_System.m_VelocityX = value; } }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            internal ParticleSystem m_System;

            public float limitMultiplier { get { return m_System.m_LimitMultiplier; } set { m_System.m_LimitMultiplier = value; } }
        }

        bool m_Playing;
        Color m_StartColor = Color.white;
        float m_StartRotation;
        float m_Duration = 5f;
        int m_MaxParticles = 1000;
        Particle[] m_Particles = new Particle[0];
        MinMaxCurve m_VelocityX;
        float m_LimitMultiplier = 1f;

        public bool isPlaying { get { return m_Playing; } }
        public float duration { get { return m_Duration; } }
        public int particleCount { get { return m_Particles.Length; } }

        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public float startRotation { get { return m_StartRotation; } set { m_StartRotation = value; } }
        public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = Math.Max(0, value); } }

        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule { m_System = this }; } }
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime { get { return new LimitVelocityOverLifetimeModule { m_System = this }; } }

        // This system, and with withChildren the systems below it too.
        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Playing = true;
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Playing = false;
        }

        public void Clear()
        {
            foreach (ParticleSystem ps in Systems(true)) ps.m_Particles = new Particle[0];
        }

        // Copies the system's particles into the array; returns how many were copied.
        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, m_Particles.Length);
            Array.Copy(m_Particles, particles, count);
            return count;
        }

        // The system's particles become the first size of the array (at most maxParticles).
        public void SetParticles(Particle[] particles, int size)
        {
            int count = Math.Max(0, Math.Min(Math.Min(size, particles.Length), m_MaxParticles));
            Particle[] kept = new Particle[count];
            Array.Copy(particles, kept, count);
            m_Particles = kept;
        }
    }
}
