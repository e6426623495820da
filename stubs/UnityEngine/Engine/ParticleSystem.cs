// Stand-in for UnityEngine (Unity engine API): ParticleSystem; emitted particles live out their lifetime in game time and are drawn nowhere.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public float remainingLifetime, startLifetime;
        }

        public float startSize = 1f, startLifetime = 5f, gravityModifier;
        public bool enableEmission = true;
        public bool isPlaying { get; private set; }
        List<Particle> alive = new List<Particle>();
        float agedAt;

        void Age()
        {
            var dt = Time.time - agedAt;
            agedAt = Time.time;
            for (int i = alive.Count - 1; i >= 0; i--)
            {
                var p = alive[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0) alive.RemoveAt(i); else alive[i] = p;
            }
        }

        public int particleCount { get { Age(); return alive.Count; } }
        /// <summary>
        /// Play only sets the flag in this stub, whereas Unity also starts emitting over time. Here
        /// particles appear only through Emit and SetParticles.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear(bool withChildren = true) { alive.Clear(); }
        public bool IsAlive(bool withChildren = true) { return particleCount > 0; }

        public void Emit(int count)
        {
            Age();
            for (int i = 0; i < count; i++)
                alive.Add(new Particle { remainingLifetime = startLifetime, startLifetime = startLifetime });
        }

        public int GetParticles(Particle[] particles)
        {
            Age();
            int n = Mathf.Min(particles.Length, alive.Count);
            alive.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            agedAt = Time.time;
            alive.Clear();
            for (int i = 0; i < size; i++) if (particles[i].remainingLifetime > 0) alive.Add(particles[i]);
        }
    }
}
