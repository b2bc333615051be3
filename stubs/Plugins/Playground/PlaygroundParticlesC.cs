// Stand-in for Particle Playground's PlaygroundParticlesC (ParticlePlayground): a particle system that emits while emit is set.
using UnityEngine;

namespace ParticlePlayground
{
    public class PlaygroundParticlesC : MonoBehaviour
    {
        public bool emit = true;
    }
}
