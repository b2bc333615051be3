/*
 * Starts and stops an effect built from every trail renderer and particle system in this object's
 * hierarchy. StartFX clears and restarts all of them. Stop turns off trail emission and stops the
 * particle systems, which by default lets particles already emitted live out their lifetime.
 */
using SydaVio.Main.Interfaces;
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine;

namespace SydaVio.Entities.Effects
{
    public class FxEffect : BaseEntity, IFxable
    {
        // --------------------------------------------------------------
        private TrailRenderer_Base[] smoothTrails;

        private ParticleSystem[] particleSystems;
        public override void Awake()
        {
            // Includes this object and its children, and any TrailRenderer_Base subtype.
            smoothTrails = GetComponentsInChildren<TrailRenderer_Base>();
            particleSystems = GetComponentsInChildren<ParticleSystem>();
        }
        // --------------------------------------------------------------
        public void StartFX(GameEntity parrent)
        {
            for (int index = 0; index < smoothTrails.Length; index++)
            {
                // Clearing first drops trail points left from an earlier run.
                smoothTrails[index].ClearSystem(true);
                smoothTrails[index].Emit = true;
            }
            for (int index = 0; index < particleSystems.Length; index++)
            {
                particleSystems[index].Clear(true);
                particleSystems[index].Simulate(0.0001f, true, true);
                particleSystems[index].Play(true);
            }
        }
        // --------------------------------------------------------------
		public void Stop()
		{
			for (int index = 0; index < smoothTrails.Length; index++)
            {
                smoothTrails[index].Emit = false;
            }
            for (int index = 0; index < particleSystems.Length; index++)
            {
                particleSystems[index].Stop(true);
            }
		}
    }
}
