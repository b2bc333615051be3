/*
 * Plays the trails and particle systems on this object in a color taken from the entity that
 * triggers it. StartFX reads that color and restarts every trail and particle system. Before
 * overwriting each particle system's start color, it saves the old one into oldColor. Stop ends
 * emission and writes those saved colors back by index, so Stop expects a StartFX to have run
 * before it.
 */
using SydaVio.Core;
using SydaVio.Components.Nature;
using SydaVio.Main.Interfaces;
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine;

namespace SydaVio.Entities.Effects
{
    public class FXColorEffect : BaseEntity, IFxable
    {
        private ParticleSystem[] particleSystems;

        private SmoothTrail[] smoothTrails;
        private Color newColor;
        public Color[] oldColor;
        public override void Awake()
        {
            smoothTrails = GetComponents<SmoothTrail>();
            particleSystems = GetComponents<ParticleSystem>();
            // One slot per particle system, matched by index.
            oldColor = new Color[particleSystems.Length];
        }
        public void StartFX(GameEntity parrent)
        {
            ColorForFxComponent colorForFxComponent = parrent.GetComponent<ColorForFxComponent>();
            // A parent without a ColorForFxComponent gets white.
            newColor = colorForFxComponent != null ? colorForFxComponent.GetCurrentColor() : Color.white;
            for (int index = 0; index < smoothTrails.Length; index++)
            {
                smoothTrails[index].ClearSystem(true);
                smoothTrails[index].Emit = true;
            }

            for (int index = 0; index < particleSystems.Length; index++)
            {
                particleSystems[index].Clear(true);
                particleSystems[index].Simulate(0.0001f, true, true);
                particleSystems[index].Play(true);

                // Saved on each StartFX from whatever startColor holds at this moment.
                oldColor[index] = particleSystems[index].startColor;
                particleSystems[index].startColor = newColor;
            }
        }
        public void Stop()
        {
            for (int index = 0; index < smoothTrails.Length; index++)
            {
                smoothTrails[index].Emit = false;
            }
            for (int index = 0; index < particleSystems.Length; index++)
            {
                particleSystems[index].startColor = oldColor[index];
                particleSystems[index].Stop(true);
            }

        }
	}
}
