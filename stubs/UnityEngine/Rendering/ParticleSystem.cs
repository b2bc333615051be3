// Stand-in for Unity's ParticleSystem (UnityEngine): play state only; no particles are simulated or held. Collision
// messages: a playing system whose particles fly (startSpeed x startLifetime metres, both 0 unless the placeholder sets
// them) sends OnParticleCollision(other) each frame for each collider in that reach within Unity's default cone (25
// degrees about the system's forward); Engine.Step runs StepAll after the animators.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool playing, paused;
        static readonly List<ParticleSystem> all = new List<ParticleSystem>();

        public ParticleSystem() { all.Add(this); }
        public float startSpeed { get; set; }
        public float startLifetime { get; set; }

        internal static void StepAll()
        {
            all.RemoveAll(p => p == null);
            foreach (ParticleSystem p in all.ToArray())
            {
                float reach = p.startSpeed * p.startLifetime;
                // Unlike Unity, where messages need the collision module with Send Collision
                // Messages on, every playing system sends them here.
                if (!p.isPlaying || reach <= 0f || !p.gameObject.activeInHierarchy) continue;
                Vector3 from = p.transform.position, forward = p.transform.forward;
                foreach (Collider c in Physics.OverlapSphere(from, reach))
                {
                    Vector3 hit = c.ClosestPoint(from + forward * Mathf.Clamp(Vector3.Dot(c.bounds.center - from, forward), 0f, reach)) - from;
                    if (hit.magnitude <= reach && Vector3.Angle(forward, hit) <= 25f)
                        p.gameObject.SendMessage("OnParticleCollision", c.gameObject, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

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
