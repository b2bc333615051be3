/*
 * Starts or stops each ParticleSystem on this object when its visibility changes: on showing, each
 * is cleared, advanced by a tiny restarting simulate step and played with its children; on hiding,
 * each is stopped with its children.
 */
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Components.Nature
{
    public class FXEnvironmentComponent : BaseComponent
    {

        public void OnChangeVisibility(bool flag)
        {
            ParticleSystem[] particleSystems = GetComponents<ParticleSystem>();

            if (flag)
            {
                for (int i = 0; i < particleSystems.Length; i++)
                {
                    particleSystems[i].Clear();
                    particleSystems[i].Simulate(0.0001f, true, true);
                    particleSystems[i].Play(true);
                }
            }
            else
            {
                for (int i = 0; i < particleSystems.Length; i++)
                {
                    particleSystems[i].Stop(true);
                }
            }
        }
    }
}
