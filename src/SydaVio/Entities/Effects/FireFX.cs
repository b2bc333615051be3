/*
 * Lets the particles of a fire effect damage what they touch, on behalf of the entity that started
 * it. StartFX stores the parent with its current weapon and DamageProcessor, starts a fresh hit
 * list, restarts all child particle systems and posts a start audio event. Each particle collision
 * then damages an attackable entity at most once per StartFX. Stop halts the particles and posts
 * the stop event, but hits still count until OnUpdate has summed 4 seconds of frame time, so
 * OnUpdate must be called each frame after Stop for that window to close.
 */
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Helpers;
using SydaVio.Entities.Player;
using SydaVio.Main.Interfaces;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using PigeonCoopToolkit.Effects.Trails;
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Entities.Effects
{
    public class FireFX : BaseEntity, IFxable
    {
        // --------------------------------------------------------------
        private GameEntity parrent;
        private DamageProcessor damageProcessor;
        private float timeout = 0f;
        /// <summary>
        /// Objects already hit since the last StartFX, whether they took damage or not.
        /// </summary>
        private List<GameObject> gameEntities;

        private bool start;
        private bool prestop;

        private ParticleSystem[] particleSystems;
        private Weapon weapon;
        public override void Awake()
        {
            base.Awake();

            particleSystems = GetComponentsInChildren<ParticleSystem>();
        }
        // --------------------------------------------------------------
        public void StartFX(GameEntity parrent)
        {
			// A null parent leaves the previous state untouched and plays nothing.
			if (parrent == null) return;
            this.parrent = parrent;
			weapon = this.parrent.GetComponent<WeaponManager>().GetCurrent();
            damageProcessor = parrent.GetComponent<DamageProcessor>();
            gameEntities = new List<GameObject>();


            start = true;
            prestop = false;
            timeout = 0f;

            for (int index = 0; index < particleSystems.Length; index++)
            {
				particleSystems[index].Clear(true);
                particleSystems[index].Simulate(0.0001f, true, true);
                particleSystems[index].Play(true);
            }
			// Name example: parent X with weapon Y posts Start_X_Punch_Y_0_Action.
			parrent.transform.AudioPostEvent("Start_" + parrent.name + "_Punch_" + weapon.Name + "_0_Action");
        }
		// --------------------------------------------------------------
		public void Stop()
		{
            for (int index = 0; index < particleSystems.Length; index++)
            {
                particleSystems[index].Stop(true);
            }
			parrent.transform.AudioPostEvent("Stop_" + parrent.name + "_Punch_" + weapon.Name + "_0_Action");
            prestop = true;
		}
		// --------------------------------------------------------------
		// --------------------------------------------------------------
		public void OnUpdate()
		{
			if (prestop)
			{
				timeout += Time.deltaTime;
				// Example: at 60 frames a second, this closes about 240 frames after Stop.
				if (timeout >= 4f)
				{
					timeout = 0f;
					prestop = false;
					start = false;
				}
			}
		}
		// --------------------------------------------------------------
		// --------------------------------------------------------------
		void OnParticleCollision(GameObject other)
        {
            // Unity calls this for particle collisions; the work lives in ParticleCollision so
            // other code can call it too.
            ParticleCollision(other);
        }
		// --------------------------------------------------------------
        public void ParticleCollision(GameObject other)
        {
            if (!start) return;
            GameEntity entity = other.GetGameEntity();
            if (entity != null && parrent != null && other != parrent.gameObject && !gameEntities.Contains(other))
            {
                gameEntities.Add(other);
                if (InteractionHelper.IsAttackable(entity))
                {
                    // Uses the weapon captured at StartFX, even if the parent has switched weapons
                    // since.
                    damageProcessor.SendDamage(entity, this.weapon.GetDamageBlock(0, false));
                }
            }
        }
    }
}
