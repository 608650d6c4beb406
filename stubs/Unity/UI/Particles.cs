// Stand-in for the Unity engine: ParticleSystem, ParticleSystemRenderer and the legacy ParticleEmitter (not the engine; no particles are simulated).
using System;

namespace UnityEngine
{
    // As Unity: a particle system always comes with its renderer.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [field: NonSerialized] public bool isPlaying { get; private set; }
        // Particles emitted since the last Clear; they do not die, nothing is simulated.
        [field: NonSerialized] public int particleCount { get; private set; }
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;

        public void Play(bool withChildren = true) { ForEach(withChildren, ps => ps.isPlaying = true); }
        public void Stop(bool withChildren = true) { ForEach(withChildren, ps => ps.isPlaying = false); }
        public void Clear(bool withChildren = true) { ForEach(withChildren, ps => ps.particleCount = 0); }

        // As Unity: Simulate leaves the system paused.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            ForEach(withChildren, ps =>
            {
                if (restart)
                    ps.particleCount = 0;
                ps.isPlaying = false;
            });
        }

        public void Emit(int count) { particleCount += Math.Max(0, count); }

        void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                action(this);
                return;
            }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                action(ps);
        }
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    public class ParticleEmitter : Component { }
}
