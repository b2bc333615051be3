/*
 * Runs a two-weapon melee punch. The entity turns in place toward the stored target. Once aligned,
 * it fires its current weapon, loads a second weapon named by the "anotherWeapon" config, and
 * shows a pooled ground projector for each weapon's range at a point picked by turn side. The node
 * succeeds after the animator's "punch" tagged state starts and ends. A "punch" event deals both
 * weapons' damage from that point and releases the projectors. Stop releases them too, and each
 * release nulls the fields so the same object is not handed back twice.
 */
using System;
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.AI;
using SydaVio.AI.Targeting;
using SydaVio.Core;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem;
using SydaVio.Entities;
using SydaVio.Helpers;
using SydaVio.Main.Components;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Camera;
using SydaVio.Main.Helpers;

namespace SydaVio.Main.AI.Custom.Iglocin
{
	public class AI_IglocinSimpleAttackNode : BTNode
	{
		private enum Action {
			Turn,
			Attack
		}

		private Animator animator;
		private Action action;
		private WeaponManager weaponManager;
		private Vector3 attackCenterPosition;
		/// <summary>
		/// The pooled projectors that show the two damage radii; they are null when none are shown.
		/// </summary>
		private GameObject damageRadiusGameobject1;
		private GameObject damageRadiusGameobject2;
		private float turnAmount;
		private bool isAnimationStarted;
		/// <summary>
		/// The second weapon, fetched on each attack; the punch event uses it for its second damage
		/// pass.
		/// </summary>
		private SydaVio.Components.Weapons.Weapon weapon = null;

		public AI_IglocinSimpleAttackNode(GameEntity entity) : base(entity)
		{
			animator = entity.GetComponent<Animator>();
			weaponManager = entity.GetComponent<WeaponManager>();
			if (weaponManager == null)
			{
				throw new Exception("Weapon manager is null: " + entity.name);
			}
		}

		public override void Visit()
		{
			// Both checks run on every visit, so a lost target fails the node at any stage.
			if (!entity.IsHaveTarget())
			{
				status = BTStatus.NODE_FAILURE;
				return;
			}

			GameEntity target = parent.storage["target"] as GameEntity;

			if (target == null)
			{
				status = BTStatus.NODE_FAILURE;
				return;
			}

			switch (status)
			{
				case BTStatus.NODE_READY:
					isAnimationStarted = false;
					status = BTStatus.NODE_RUNNING;
					action = Action.Turn;
					break;

				case BTStatus.NODE_RUNNING:
					switch (action)
					{
						case Action.Turn:
							TurnTo(target);
							break;

						case Action.Attack:
							// Eases "turn" toward zero at ten times Time.deltaTime per frame while
							// the punch plays.
							animator.SetFloat("turn", Mathf.Lerp(animator.GetFloat("turn"), 0f, Time.deltaTime * 10f));
							// This latch stops the node from succeeding before the animator has
							// entered the punch state.
							if (!isAnimationStarted) {
								isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
							}
							if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
							{
								status = BTStatus.NODE_SUCCESS;
							}
							break;
					}
					break;
			}
		}

        public override void Stop()
        {
            // Covers runs that end without a punch event; nulling the fields keeps a later release
            // from repeating.
            ClearVisualRadius(damageRadiusGameobject1);
            ClearVisualRadius(damageRadiusGameobject2);
            damageRadiusGameobject1 = null;
            damageRadiusGameobject2 = null;
        }

        private void TurnTo(GameEntity target)
		{
			Vector3 direction = target.cachedTransform.position - entity.cachedTransform.position;
			direction.y = 0f;
			direction.Normalize();

			// Signed yaw: negative when the target is to the right, positive when it is to the
			// left. For example, 60 degrees to the right gives -60.
			float angle = Vector3.Angle(entity.cachedTransform.forward, direction) * -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, direction).y);
			// Two chained lerps at 15 times Time.deltaTime. From 0 toward -0.667 at a
			// Time.deltaTime of 0.02, this gives -0.2 and then -0.06 on the first frame.
			float lastAmount = Mathf.Lerp(turnAmount, Mathf.Clamp(angle / 90f, -1f, 1f), Time.deltaTime * 15f);

			turnAmount = Mathf.Lerp(turnAmount, lastAmount, Time.deltaTime * 15f);

			animator.SetFloat("turn", turnAmount);

			ApplyExtraTurnRotation();

			// Fires once the yaw is under "angleOffset" degrees (default 25).
			if (Mathf.Abs(angle) < GetConfigFloat("angleOffset", 25f))
			{
				// "side" is the yaw clamped to ±1, so beyond 1 degree it is just the sign. For
				// example, -10 gives -1 and 0.5 gives 0.5.
				animator.SetFloat("side", Mathf.Clamp(angle, -1f, 1f));
				// A side of 0 or more centers the attack on the "PantherLLegPalm 1" bone,
				// otherwise on "PantherRLegPalm 1"; the center is then pushed 5 units along the
				// entity's forward.
				attackCenterPosition = ((Mathf.Clamp(angle, -1f, 1f) >= 0f ? SydaVio.Extensions.TransformExtensions.AdvancedFind(entity.cachedTransform, "PantherLLegPalm 1").position : SydaVio.Extensions.TransformExtensions.AdvancedFind(entity.cachedTransform, "PantherRLegPalm 1").position) + entity.cachedTransform.forward * 5f);
                weaponManager.GetCurrent().Attack(-1);
				action = Action.Attack;
                // Fetched by the configured "anotherWeapon" name each time an attack fires.
                weapon = entity.gameObject.LoadWeaponByName(GetConfigString("anotherWeapon", null), null);
                // The projectors are placed only after attackCenterPosition is set, because
                // AddVisualRadius reads it.
                AddVisualRadius(out damageRadiusGameobject1, weaponManager.GetCurrent());
                AddVisualRadius(out damageRadiusGameobject2, weapon);
            }
        }

		private void ApplyExtraTurnRotation()
		{
			entity.cachedTransform.Rotate(0f, -turnAmount * GetConfigFloat("turnSpeed", 180f) * Time.deltaTime, 0f);
		}

        private void AddVisualRadius(out GameObject gameObject, SydaVio.Components.Weapons.Weapon weapon)
        {
            // Takes a "projector_distance" object from the pool and sets its orthographic size to
            // the weapon's attack range at index 0.
            gameObject = GameController.instance.pooler.Fetch("projector_distance", true);
            gameObject.GetComponent<Projector>().orthographicSize = weapon.GetAttackRange(0);
            // Parented under the camera's parent and rotated 90 degrees on X so that it projects
            // straight down onto the attack center.
            gameObject.transform.parent = CameraEntity.current.cachedTransform.parent;
            gameObject.transform.position = attackCenterPosition;
            gameObject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            gameObject.SetActive(true);
        }

        private void ClearVisualRadius(GameObject gameObject)
        {
            // Null means nothing is shown, so calling this twice, or before any attack, does
            // nothing.
            if (gameObject == null) return;
            GameController.instance.pooler.Release(gameObject);

        }

        public override void OnEvent(object evdata)
        {
            string type = (string)evdata;
            if (type == "punch")
            {
                // Damage needs a stored target, but the effects, audio and projector release
                // happen either way.
                GameEntity target = parent.storage["target"] as GameEntity;   
                if (target != null)
                {
                    // First pass: the current weapon's sector, range and damage at index 0,
                    // measured from the stored center.
                    GameEntity[] targets = DamageSenderHelper.GetRangedEntities(entity, attackCenterPosition, entity.cachedTransform.forward, weaponManager.GetCurrent().GetSector(0, 45f), 1f, weaponManager.GetCurrent().GetAttackRange(0));
                    DamageProcessor damageProcessor = entity.GetComponent<DamageProcessor>();
                    for (int i = 0; i < targets.Length; i++)
                    {
                        if (targets[i].gameObject != entity.gameObject && !(targets[i] is SydaVio.Entities.Enemies.Giant.GiantBossPart))
                        {
                            damageProcessor.SendDamage(targets[i], weaponManager.GetCurrent().GetDamageBlock(0, false), null);
                        }
                    }

                    // Second pass: the loaded weapon's sector, range and damage from the same
                    // center. An entity inside both areas is damaged twice.
                    targets = DamageSenderHelper.GetRangedEntities(entity, attackCenterPosition, entity.cachedTransform.forward, weapon.GetSector(0, 45f), 1f, weapon.GetAttackRange(0));
                    for (int i = 0; i < targets.Length; i++)
                    {
                        if (targets[i].gameObject != entity.gameObject && !(targets[i] is SydaVio.Entities.Enemies.Giant.GiantBossPart))
                        {
                            damageProcessor.SendDamage(targets[i], weapon.GetDamageBlock(0, false), null);
                        }
                    }
                }

                // Plays the current weapon's "on_punch_weapon_fx_effect" list from the entity's
                // "fxBank", attaching and then detaching it.
                GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
                GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
                // The audio event name joins the entity name, "_Punch_", the current weapon's name
                // and "_0_Action".
                entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
                // The projectors go back to the pool once damage is dealt; nulling the fields
                // keeps Stop from releasing them again.
                ClearVisualRadius(damageRadiusGameobject1);
                ClearVisualRadius(damageRadiusGameobject2);
                damageRadiusGameobject1 = null;
                damageRadiusGameobject2 = null;
            }
            // Base handling runs for every event.
            base.OnEvent(evdata);
        }

		public override bool CanInterrupt()
		{
			return false;
		}
	}
}
