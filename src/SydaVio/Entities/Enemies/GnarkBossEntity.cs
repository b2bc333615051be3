/*
 * A boss that makes angry runs and can be talked to while it has no target.
 * OnControllerColliderHit pushes away any non-terrain entity it touches. While the mover's move
 * type is 1, it also handles each entity once per run. That entity takes damage from the current
 * weapon with a HornerAngleAttack option, and angryRunPoints drain by its collisionPenalty, or
 * drop to zero if its damageClass is equal or higher. When the points run out, a MobActionFastStop
 * is pushed and the points are refilled. OnStartAngryRun refills the points and clears the
 * once-only list. Interacting and talking need the boss alive, enabled and without a target.
 */
using System;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Components.Character;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Player;
using SydaVio.Interfaces;
using SydaVio.Main.Interfaces;
using SydaVio.Helpers;
using SydaVio.Extensions;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components.ControlSystem;
using SydaVio.Main.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.DamageSystem;
using UnityEngine;

namespace SydaVio.Entities.Enemies
{
    public class GnarkBossEntity : EnemyEntity, IInteractable, ITalkable
    {

        /// <summary>
        /// Entities already handled in the current run; a null list lets the same entity be handled
        /// again.
        /// </summary>
        public List<GameEntity> excludedEntities;

        public int angryRunPoints;
        public int maxAngryRunPoints;

		public int ramCount;
		public int missCount;

        /// <summary>
        /// Set back to 1 by OnReset.
        /// </summary>
        public int friendsCallsAvalible = 1;

        public bool weaponFired;
        public override void Awake()
        {
            base.Awake();
            ramCount = config.GetInt("ramCount");
            weaponFired = false;
        }

        public CharacterActionMachine GetActionMachine()
        {
            return actionMachine;
        }

        public override void OnDeathComplete(TimerResult result)
        {
            base.OnDeathComplete(result);
            CameraEntity.current.UnstackBoss(this);
        }
        public override void OnChangeVisibility(bool flag)
        {
            base.OnChangeVisibility(flag);
            if (flag && !isDeath)
            {
                // Becoming visible without a target leaves the camera stack unchanged.
                if (IsHaveTarget())
                {
                    CameraEntity.current.StackBoss(this);
                }
            }
            else
            {
                CameraEntity.current.UnstackBoss(this);
            }
        }

        public override void OnReset()
        {
            base.OnReset();
            friendsCallsAvalible = 1;
        }

        public void OnStartAngryRun()
        {
            angryRunPoints = maxAngryRunPoints;
            excludedEntities.Clear();
        }

        public void IncreaseMissCount(int count)
        {
			missCount += count;
        }

		

        public override void OnControllerColliderHit(ControllerColliderHit c)
        {
            // Terrain hits return before the base handler runs.
            if (c.gameObject.layer == LayerMask.NameToLayer("Terrain")) return;
            base.OnControllerColliderHit(c);
            if (c.gameObject == null) return;
            GameEntity entity = c.gameObject.GetGameEntity();
			if (entity != null)
			{
				Mover mover = entity.GetComponent<Mover>();
				if (mover != null)
				{
					// Example: boss at (0,0,0) and entity at (3,0,4) give direction (0.6,0,0.8),
					// pointing away from the boss, times repulsion_speed.
					mover.SetExternalForce(-(transform.position - entity.transform.position).normalized * config.GetFloat("repulsion_speed"), config.GetFloat("repulsion_timeout"));

				}
			}
            // The repulsion above applies at any move type; the rest runs only when the move type
            // is approximately 1.
            if (!Mathf.Approximately(this.mover.GetMoveType(), 1)) return;

            if (entity != null && entity.name != name)
            {
				if (excludedEntities != null)
				{
					if (excludedEntities.Contains(entity)) return;
					excludedEntities.Add(entity);
				}
                if ((entity is EnemyEntity || entity is CharacterEntity) && entity.config != null)
                {
                    // Example: boss damageClass 2 and entity damageClass 3 zero the points,
                    // forcing the fast stop below.
                    if (entity.config.GetInt("damageClass") >= config.GetInt("damageClass"))
                    {
                        angryRunPoints = 0;
                    }

                    if (weaponManager != null)
                    {
						DamageBlock block = weaponManager.GetCurrent().GetDamageBlock(0, false);
                        block.GetDamage(0).AddOption("HornerAngleAttack", "45f");
                        this.damageProcessor.SendDamage(entity, block);
                    }
                }

                // Example: 10 points and a collisionPenalty of 4 leave 6; this runs for any entity
                // with a config, not only enemies and characters.
                if (entity.config != null) angryRunPoints -= entity.config.GetInt("collisionPenalty");

                if (angryRunPoints <= 0)
                {
                    actionMachine.PushAction(new MobActionFastStop(gameObject));
                    angryRunPoints = maxAngryRunPoints;
                }
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (!IsHaveTarget()) return;
            Mover targetMover = GetPriorityEnemy().GetComponent<Mover>();
            // Predicted point: the target's position plus its mover input times
            // angryRanDistancePrediction (default 2); the wire sphere reads that key with no
            // default.
            Vector3 direction = targetMover.GetInput();


            Color col = Gizmos.color;

            Gizmos.color = Color.cyan;
			Gizmos.DrawLine(GetPriorityEnemy().cachedTransform.position + direction * config.GetFloat("angryRanDistancePrediction", 2f), cachedTransform.position);
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(GetPriorityEnemy().cachedTransform.position + direction * config.GetFloat("angryRanDistancePrediction", 2f), 0.5f);
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(cachedTransform.position, config.GetFloat("angryRanDistancePrediction"));

            Gizmos.color = col;
        }

        public bool IsInteractable()
        {
            return !isDeath && enabled && !IsHaveTarget();
        }

        public string GetInteractLabel()
        {
            return config.GetString("interactLabel");
        }

        public override void OnInteract()
        {
            // Talk goes to components on this object; having no receiver is not an error.
            SendMessage("Talk", SendMessageOptions.DontRequireReceiver);
        }

        public bool IsTalkable()
        {
            return !isDeath && enabled && !IsHaveTarget();
        }
    }
}
