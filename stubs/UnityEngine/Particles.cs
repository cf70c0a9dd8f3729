// Stand-in for the Unity engine: ParticleSystem — a holder of particles that the game reads and writes; nothing is simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public class ParticleSystem : Component
    {
        Particle[] particles = new Particle[0];
        bool emissionEnabled = true;
        float startLifetime = 5f;
        float playStart;
        bool playing;
        MeshRenderer shapeRenderer;

        public ParticleSystemSimulationSpace simulationSpace { get; set; } = ParticleSystemSimulationSpace.Local;
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool isPlaying => playing && (loop || Time.time - playStart < duration);
        public float time => playing ? (loop ? (Time.time - playStart) % duration : Math.Min(Time.time - playStart, duration)) : 0f;
        public int particleCount => particles.Length;

        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public MainModule main => new MainModule(this);

        public void Play() { playing = true; playStart = Time.time; }
        public void Stop() => playing = false;

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Length);
            Array.Copy(particles, buffer, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles = new Particle[Math.Min(size, buffer.Length)];
            Array.Copy(buffer, particles, particles.Length);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 axisOfRotation { get; set; }
            public float remainingLifetime { get; set; }
            public float lifetime { get => remainingLifetime; set => remainingLifetime = value; }
            public float startLifetime { get; set; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public MeshRenderer meshRenderer { get => ps.shapeRenderer; set => ps.shapeRenderer = value; }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            /// <summary>
            /// Only the constant of the curve is stored, so a curve with another mode keeps just
            /// its constant; in Unity, MainModule.startLifetime keeps the whole MinMaxCurve,
            /// including curve and two-constant modes.
            /// </summary>
            public MinMaxCurve startLifetime { get => new MinMaxCurve(ps.startLifetime); set => ps.startLifetime = value.constant; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
