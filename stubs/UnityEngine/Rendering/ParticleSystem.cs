// Stand-in for Unity's ParticleSystem (UnityEngine): play state only; no particles are simulated or held.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool playing, paused;

        public Color startColor { get; set; } = Color.white;
        public bool isPlaying { get { return playing && !paused; } }
        public bool isStopped { get { return !playing; } }

        delegate void Op(ParticleSystem p);
        void Each(bool withChildren, Op op)
        {
            if (!withChildren) { op(this); return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) op(p);
        }

        public void Play(bool withChildren = true) { Each(withChildren, p => { p.playing = true; p.paused = false; }); }
        public void Stop(bool withChildren = true) { Each(withChildren, p => p.playing = p.paused = false); }
        public void Pause(bool withChildren = true) { Each(withChildren, p => p.paused = p.playing); }

        // A system lives while playing or paused (there are no lingering particles).
        public bool IsAlive(bool withChildren = true)
        {
            bool alive = false;
            Each(withChildren, p => alive |= p.playing);
            return alive;
        }

        // No particles are held, so there is nothing to clear.
        public void Clear(bool withChildren = true) { }

        // Fast-forwarding leaves the system paused, as in Unity.
        public void Simulate(float t, bool withChildren, bool restart = true) { Each(withChildren, p => p.playing = p.paused = true); }
    }
}
