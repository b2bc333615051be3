/*
 * Restarts the trail and particle effects on this same object from a cleared state each time
 * StartFX is called. Stop is empty, so once started, the trails keep emitting and the particle
 * systems keep playing.
 */
using SydaVio.Main.Interfaces;
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine;

namespace SydaVio.Entities.Effects
{
    public class EffectWithoutStop : BaseEntity, IFxable
    {
        // --------------------------------------------------------------
        private SmoothTrail[] smoothTrails;

        private ParticleSystem[] particleSystems;
        public override void Awake()
        {
            smoothTrails = GetComponents<SmoothTrail>();
            particleSystems  = GetComponents<ParticleSystem>();
        }
        // --------------------------------------------------------------
        public void StartFX(GameEntity parrent)
        {
            for (int index = 0; index < smoothTrails.Length; index++)
            {
                smoothTrails[index].ClearSystem(true);
                smoothTrails[index].Emit = true;
            }
            for (int index = 0; index < particleSystems.Length; index++)
            {
                particleSystems[index].Clear(true);
                // With restart set, this tiny simulate step resets the system's time, so Play
                // begins a fresh run instead of resuming the old one.
                particleSystems[index].Simulate(0.0001f, true, true);
                particleSystems[index].Play(true);
            }
        }
        // --------------------------------------------------------------
		public void Stop()
		{
	
		}
    }
}
