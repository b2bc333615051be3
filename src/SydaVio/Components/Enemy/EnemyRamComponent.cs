/*
 * Handles collisions during an angry run. Trigger entries and character controller hits both go to
 * HandleRam, and the controller path first broadcasts ANGRY_RUN_COLLIDER_EVEN. A ram damages an
 * attackable enemy or character with the current weapon's first damage block and notifies the hit
 * entity. It then spends run points and pushes a fast stop action once they run out. OnLoad reads
 * the point budget and OnStartAngryRun refills it.
 */
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Main.Interfaces;
using SydaVio.Achievements;
using UnityEngine;
namespace SydaVio.Components.Enemy
{
    public class EnemyRamComponent : BaseComponent
    {
        public static string ANGRY_RUN_COLLIDER_EVEN = "ANGRY_RUN_COLLIDER_EVEN";

        private IMover mover;

        private WeaponManager weaponManager;

        private DamageProcessor damageProcessor;

        /// <summary>
        /// Remaining budget for the current run. At zero, HandleRam does nothing.
        /// </summary>
        private int angryRunPoints;

        private int maxAngryRunPoints;

		public override void Awake()
		{
            base.Awake();
            this.mover = this.GetComponent<IMover>();
            this.weaponManager = this.GetComponent<WeaponManager>();
            this.damageProcessor = this.GetComponent<DamageProcessor>();
        }

		public override void OnLoad(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
		{
            base.OnLoad(storage);
            // With the default 0, an entity without "angryRunPoints" never rams.
            this.angryRunPoints = this.maxAngryRunPoints = this.Entity.config.GetInt("angryRunPoints", 0);
        }

        public void OnStartAngryRun() {
            this.angryRunPoints = this.maxAngryRunPoints;
        }

		public void OnDamageSended(DamageBlock damageBlock)
		{
      
		}

		public void OnHealthStateChanged(HealthComponent.HEALTH_STATE state)
		{
			if (state == HealthComponent.HEALTH_STATE.STATE_DEATH)
			{
				
			}
		}

		private void HandleRam(GameObject c)
		{
			// Terrain hits are ignored. A "horner" only rams while the mover's move type is 1, and
			// other types ignore the move type. The entity also needs a target and a nonzero point
			// count.
			if ((c != null && c.layer != LayerMask.NameToLayer("Terrain")) && (!this.Entity.CheckType("horner") || Mathf.Approximately(this.mover.GetMoveType(), 1f)) && this.angryRunPoints != 0 && this.Entity.IsHaveTarget())
			{
				GameEntity gameEntity = c.GetGameEntity();
				// Entities sharing this object's name are skipped, which keeps the rammer from
				// hitting itself.
				if ((gameEntity != null) && ((gameEntity.name != this.name)))
				{
					if ((gameEntity is EnemyEntity || gameEntity is CharacterEntity) && (gameEntity.config != null))
					{
						if ((this.weaponManager != null))
						{
							if (InteractionHelper.IsAttackable(gameEntity, this.Entity))
							{
                                DamageBlock damageBlock = this.weaponManager.GetCurrent().GetDamageBlock(0, false);
								this.damageProcessor.SendDamage(gameEntity, damageBlock, null);
								// A damaging hit uses up all points, so the fast stop below
								// follows within the same call.
								this.angryRunPoints = 0;
							}
						}
					}
                    
                    if(this.Entity.CheckType("horner") && gameEntity.CheckType("tree")) 
                    {
                        GameController.Service<AchievementService>().ProcessEvent("HORNER_PUSH_TREE", new object[0]);
                    }

					// Every other entity that gets this far receives OnFragileForce, whether it
					// was damaged or not.
					gameEntity.SendMessage("OnFragileForce", this.Entity, SendMessageOptions.DontRequireReceiver);
					if ((gameEntity.config != null) && this.angryRunPoints > 0)
					{
                        // Non-damaging collisions subtract the hit entity's "collisionPenalty",
                        // default 1. For example, 5 points with penalty 2 go 3, 1, -1, so the
                        // third such hit triggers the stop.
                        this.angryRunPoints -= gameEntity.config.GetInt("collisionPenalty", 1);
					}
					if (this.angryRunPoints <= 0)
					{
                        var mob = this.Entity as Entities.Enemies.EnemyEntity;
                        if (mob != null)
						{
							mob.GetActionMachine().PushAction(new MobActionFastStop(base.gameObject));
						}
					}
				}
			}
		}

		public void OnTriggerEnter(Collider collision)
		{
			this.HandleRam(collision.gameObject);
		}

		public void OnControllerColliderHit(ControllerColliderHit c)
		{
			// The event fires for every controller hit, before any of the ram checks.
			GlobalEvents.Execute(ANGRY_RUN_COLLIDER_EVEN, new object[]
			{
				c.gameObject
			});
			this.HandleRam(c.gameObject);
		}
    }
}
