/*
 * Runs one melee swing, normal or strong, for the player. On start it triggers the weapon, sends
 * intents to entities in range, picks a target or direction and starts a dash coroutine toward it.
 * Animation events then apply damage on "punch" and spawn weapon effects. Update watches the
 * animator's "punch" or "strongpunch" tag to speed up the clip, play the swing sound once and
 * decide when the action ends. Backward stick input can cancel the swing into Idle, and a queued
 * follow-up attack can force an early exit to chain a combo. OnStopRunning undoes the speed
 * affectors, movement, intents and invulnerability, and drops the weapon if it broke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Libs.Input;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;
using SydaVio.UI.InGame;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
	public class PlayerActionAttack : BaseAction
	{
		private GameEntity entity;

		/// <summary>
		/// Intents sent at the start of the swing. They are withdrawn when damage is applied or
		/// when the action stops.
		/// </summary>
		private List<IntentData> intentDatas = new List<IntentData>();

		private Mover mover;

		private Animator animator;

		private MeleeWeaponManager weaponManager;

		private bool isAnimationStarted;

		private Coroutine moveDashCoroutine;

		/// <summary>
		/// Default dash speed. Both dash values are read from the weapon current at construction
		/// time.
		/// </summary>
		private float moveDashSpeed = 40f;

		private float maxDashDistance;

		private AnimationSpeedModifierComponent animationSpeedModifier;

		private bool isPlayed;

		private bool isStrong = false;

		/// <summary>
		/// Which attack index the weapon uses: 0 for a normal swing and 1 for a strong one. Each
		/// strong "punch" event increments it, so later hits of a multi-hit strong attack use the
		/// following indices.
		/// </summary>
		private int punchIndex = 0;

		private bool isSuccessPunch = false;

		private bool forceExit = false;

		private bool isPunchCompleted = false;

		private long startTime = 0;

		/// <summary>
		/// Passed through to the weapon's OnAnimationAttack when damage is applied.
		/// </summary>
		public bool isImproved = false;

		public PlayerActionAttack(GameEntity gameEntity, bool isStrong = false) : base(2, false, "attack")
		{
			this.isStrong = isStrong;
			if (isStrong)
			{
				// A distinct name lets the action machine count and remove queued strong attacks
				// separately from normal ones.
				this.name = "strongattack";
			}
			entity = gameEntity;
			mover = entity.GetComponent<Mover>();
			animator = entity.GetComponent<Animator>();
			weaponManager = entity.GetComponent<MeleeWeaponManager>();
			animationSpeedModifier = entity.GetComponent<AnimationSpeedModifierComponent>();
			moveDashSpeed = weaponManager.GetCurrent().config.GetFloat("moveDashSpeed", moveDashSpeed);
			maxDashDistance = weaponManager.GetCurrent().config.GetFloat("maxDashDistance", 5f);
			instant = false;
		}

		/// <summary>
		/// Skips the attacker itself and any entity with an empty GUID. Each sent intent is
		/// recorded so StopIntent can remove it later.
		/// </summary>
		private void SendIntents(string intent, int punchIndex)
		{
			MeleeWeapon meleeWeapon = weaponManager.GetCurrent() as MeleeWeapon;
			if (meleeWeapon != null)
			{
				GameEntity[] rangedEntities = meleeWeapon.GetRangedEntities(punchIndex);
				IntentSender component = entity.GetComponent<IntentSender>();
				foreach (GameEntity gameEntity in rangedEntities)
				{
					if (!(gameEntity.GUID == entity.GUID) && !string.IsNullOrEmpty(gameEntity.GUID))
					{
						IntentData intentData = new IntentData(gameEntity, entity, intent);
						component.SendIntent(intentData);
						intentDatas.Add(intentData);
					}
				}
			}
		}

		private void StopIntent()
		{
			IntentSender component = entity.GetComponent<IntentSender>();
			for (int i = 0; i < intentDatas.Count; i++)
			{
				component.RemoveIntent(intentDatas[i]);
			}
			intentDatas.Clear();
		}

		public override void OnPushed()
		{
			// Priority is 1 while queued and is raised to 3 once the action starts running.
			priority = 1;
		}

		public override void OnStartRunning()
		{
			base.OnStartRunning();
			GlobalEvents.Execute("PLAYER_ATTACK");
			priority = 3;
			isAnimationStarted = false;
			isPlayed = false;
			mover.SetSpeed(1f);
			// Index 0 of "intent_tag" is used for normal swings and index 1 for strong ones. A
			// shorter array simply sends no intents.
			string[] stringArray = weaponManager.GetCurrent().config.GetStringArray("intent_tag");
			if (isStrong)
			{
				weaponManager.GetCurrent().AttackStrong(1);
				if (stringArray.Length >= 2)
				{
					SendIntents(stringArray[1], 1);
				}
			}
			else
			{
				weaponManager.GetCurrent().Attack();
				if (stringArray.Length >= 1)
				{
					SendIntents(stringArray[0], 0);
				}
			}
			StartAlignToTarget();
			if (isStrong)
			{
				entity.GetComponent<DamageEffectProcessor>().AddEffect("strong_attack_invulnerability");
				GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("STRONG_ATTACK");
			}
			punchIndex = (isStrong ? 1 : 0);
			startTime = TimeHelper.FullClockTimeMiliseconds();
		}

		public override void OnStopRunning()
		{
			base.OnStopRunning();
			StopIntent();
			// Cleanup runs only if the action actually started.
			if (IsStarted())
			{
				entity.gameObject.ClearTrails();
				StopDashCoroutine();
				mover.Stop();
				weaponManager.GetCurrent().ResetTriger();
				animationSpeedModifier.RemoveSpeedAffector("strongpunch", "punch_speed");
				animationSpeedModifier.RemoveSpeedAffector("punch", "punch_speed");
				mover.ResetSpeed();
				if (isStrong)
				{
					entity.GetComponent<DamageEffectProcessor>().RemoveEffect("strong_attack_invulnerability");
				}
				Weapon current = weaponManager.GetCurrent();
				if (current != null && current.CheckBroken())
				{
					AudioHelper.PostEvent("Play_Weapon_Broken");
					((object)entity as CharacterEntity).DropBrokenMeleeWeapon();
				}
			}
		}

		public override bool Update()
		{
			bool flag = false;
			bool flag2 = false;
			// Runs once, on the first frame the tagged state is current. Attack speed is the
			// weapon's "punch_speed" times (1 + the mech-maker sum): 1.2 with a sum of 0.25 gives
			// 1.5.
			if (!isAnimationStarted && animator.GetCurrentAnimatorStateInfo(0).IsTag(isStrong ? "strongpunch" : "punch"))
			{
				if (!isStrong)
				{
					entity.GetComponent<AttackQTEController>().OnStartAttackAnimation();
				}
				isAnimationStarted = true;
				float num = weaponManager.GetCurrent().config.GetFloat("punch_speed", 1f);
				MechMakerComponent component = entity.GetComponent<MechMakerComponent>();
				if ((bool)component)
				{
					float configSumFloatValue = component.GetConfigSumFloatValue("punch_speed");
					num *= configSumFloatValue + 1f;
				}
				animationSpeedModifier.AddSpeedAffector("strongpunch", "punch_speed", num);
				animationSpeedModifier.AddSpeedAffector("punch", "punch_speed", num);
			}
			// The swing sound plays once, while normalized time is between 0.1 and 0.3 of the
			// clip.
			if (!isPlayed && isAnimationStarted && animator.GetCurrentAnimatorStateInfo(0).IsTag(isStrong ? "strongpunch" : "punch") && animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.1f && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.3f)
			{
				if (isStrong)
				{
					entity.cachedTransform.AudioPostEvent("Play_" + entity.GetSoundKey() + "_" + weaponManager.GetCurrent().GetSoundKey() + "_StrongAttack");
				}
				else
				{
					entity.cachedTransform.AudioPostEvent("Play_" + entity.GetSoundKey() + "_" + weaponManager.GetCurrent().GetSoundKey() + "_Attack");
				}
				isPlayed = true;
			}
			// The swing is finished when the tagged state has been left and no transition is in
			// progress.
			if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag(isStrong ? "strongpunch" : "punch") && !animator.IsInTransition(0))
			{
				flag = true;
			}
			// Stick input is rotated into world space by the camera angle. A negative dot product
			// with the facing means the player is pulling backwards.
			Vector3 a = InputService.adaptiveControll.Move();
			a = Vector3Extensions.RotateAroundY(a, CameraEntity.current.angle);
			if (Vector3.Dot(a, entity.transform.forward) < 0f)
			{
				flag2 = true;
			}
			bool flag3 = IsAttackQueued();
			// Backward input is ignored while another attack is queued, so queued combos are not
			// cancelled.
			flag2 = (flag2 && !flag3);
			// Once the punch has landed, a queued follow-up fires a force-quit trigger. The count
			// for "attack" must exceed 1, the same threshold IsAttackQueued uses.
			bool flag4 = !flag2 && isPunchCompleted && name == "attack" && !animator.IsInTransition(0);
			if (flag4 && entity.GetComponent<PlayerController>().actionMachine.GetActionCount("attack") > 1)
			{
				animator.SetTrigger("force_quit");
				forceExit = true;
			}
			if (flag4 && entity.GetComponent<PlayerController>().actionMachine.GetActionCount("strongattack") > 0)
			{
				animator.SetTrigger("strong_force_quit");
				forceExit = true;
			}
			// Pulling back after the hit landed, without a forced exit, cancels into Idle with a
			// 0.1-second fade.
			if (flag2 && isPunchCompleted && !forceExit && !flag)
			{
				flag = true;
				animator.CrossFadeInFixedTime("Idle", 0.1f);
			}
			// A backward cancel also drops any queued attacks.
			if (flag && flag2)
			{
				entity.GetComponent<PlayerController>().actionMachine.RemoveQueued("attack");
				entity.GetComponent<PlayerController>().actionMachine.RemoveQueued("strongattack");
			}
			if (flag || forceExit)
			{
				animationSpeedModifier.RemoveSpeedAffector("strongpunch", "punch_speed");
				animationSpeedModifier.RemoveSpeedAffector("punch", "punch_speed");
			}
			return flag || forceExit;
		}

		public bool IsAttackQueued()
		{
			return entity.GetComponent<PlayerController>().actionMachine.GetActionCount("strongattack") > 0 || entity.GetComponent<PlayerController>().actionMachine.GetActionCount("attack") > 1;
		}

		public override void OnEvent(object evdata)
		{
			string text = (string)evdata;
			switch (text)
			{
			case "punch":
				if (entity.config.GetBool("debugPunchTime"))
				{
					startTime = TimeHelper.FullClockTimeMiliseconds();
				}
				StopDashCoroutine();
				// The dash stops at the moment of impact, before damage is applied with the
				// current index.
				isSuccessPunch = ApplyDamage(punchIndex);
				if (isStrong)
				{
					punchIndex++;
				}
				isPunchCompleted = true;
				break;
			default:
				// Any other event whose name contains "effect" is treated as a weapon config key
				// listing effect names.
				if (text.Contains("effect"))
				{
					StartFx(text);
				}
				break;
			}
		}

		public bool ApplyDamage(int punchIndex)
		{
			Weapon current = weaponManager.GetCurrent();
			// Damage application and intent removal happen together, so intents last only until
			// the hit lands.
			bool num = current.OnAnimationAttack(punchIndex, default(Vector3), null, isImproved, true);
			StopIntent();
			return num;
		}

		public override bool IsContinuous()
		{
			return false;
		}

		public void StopDashCoroutine()
		{
			// Clears the handle after stopping, so a second call does nothing.
			if (moveDashCoroutine != null)
			{
				entity.StopCoroutine(moveDashCoroutine);
				moveDashCoroutine = null;
				mover.Stop();
			}
		}

		/// <summary>
		/// Dashes only when the point is beyond the weapon's attack distance. Each physics step
		/// steers toward the point, scaled by "dash_curve", and stops within range or after
		/// travelling maxDashDistance. With a point 12 away, a range of 2 and a maximum of 5, it
		/// stops after 5 units.
		/// </summary>
		public IEnumerator DashCoroutine(Vector3 position)
		{
			float distance = entity.GetEffectiveDistanceToVec(position);
			Vector3 original = entity.transform.position;
			if (distance > weaponManager.GetCurrent().GetAttackDistance(punchIndex))
			{
				do
				{
					distance = entity.GetEffectiveDistanceToVec(position);
					Vector3 direction = (position - entity.transform.position).normalized;
					direction.y = 0f;
					mover.SetInput(moveDashSpeed * direction * animator.GetFloat("dash_curve"));
					yield return new WaitForFixedUpdate();
				}
				while (distance > weaponManager.GetCurrent().GetAttackDistance(punchIndex) && Vector3.Distance(original, entity.cachedTransform.position) < maxDashDistance);
				mover.Stop();
			}
		}

		/// <summary>
		/// Same loop as the point version, but it follows the target's moving position and uses the
		/// entity-to-entity distance.
		/// </summary>
		public IEnumerator DashCoroutine(GameEntity target)
		{
			float distance = entity.GetEffectiveDistance(target.gameObject);
			Vector3 original = entity.transform.position;
			if (distance > weaponManager.GetCurrent().GetAttackDistance(punchIndex))
			{
				do
				{
					distance = entity.GetEffectiveDistance(target.gameObject);
					Vector3 direction = (target.transform.position - entity.transform.position).normalized;
					direction.y = 0f;
					mover.SetInput(moveDashSpeed * direction * animator.GetFloat("dash_curve"));
					yield return new WaitForFixedUpdate();
				}
				while (distance > weaponManager.GetCurrent().GetAttackDistance(punchIndex) && Vector3.Distance(original, entity.cachedTransform.position) < maxDashDistance);
				mover.Stop();
			}
		}

		private GameObject FindTargetAdvanced(Vector3 direction)
		{
			float targetSearchRadius = entity.config.GetFloat("targetSearchRadius", 8f);
			// Candidates are targetable enemies within "targetSearchRadius", which defaults to 8.
			IEnumerable<GameEntity> enumerable = (from x in RaycastHelper.GetEntitiesInRadius(mover.transform.position, targetSearchRadius)
				where InteractionHelper.IsTargetable(x, entity) && (x is EnemyEntity || x.CheckType("Enemy"))
				select x).ToArray();
			// Score is alignment plus closeness. An enemy straight ahead at 4 of 8 scores 1 + 0.5
			// = 1.5, while one at 90 degrees and 2 away scores 0 + 0.75 = 0.75.
			enumerable = from x in enumerable
				orderby Vector3.Dot(direction.normalized, (x.transform.position - mover.transform.position).normalized) + (1f - Vector3.Distance(x.transform.position, mover.transform.position) / targetSearchRadius) descending
				select x;
			// This ordering is stable, and every candidate already passed the enemy filter, so the
			// score order is kept.
			enumerable = from x in enumerable
				orderby (x is EnemyEntity || x.CheckType("Enemy")) ? 0 : 1
				select x;
			GameEntity gameEntity = enumerable.FirstOrDefault();
			if ((bool)gameEntity)
			{
				return gameEntity.gameObject;
			}
			return null;
		}

		public void StartAlignToTarget()
		{
			GameEntity gameEntity = null;
			// With a mouse, the entity under the cursor is tried first. It is dropped if it cannot
			// attack the player's current character.
			if (!GameController.instance.inputService.IsGamepad())
			{
				GameObject gameObject = RaycastHelper.RaycastTargetEntity(Input.mousePosition);
				if ((bool)gameObject)
				{
					gameEntity = gameObject.GetGameEntity();
				}
			}
			if ((bool)gameEntity && !gameEntity.CanEntityAttackMe(GameController.instance.playerEntity.GetCurrentCharacter()))
			{
				gameEntity = null;
			}
			Vector3 vector = entity.cachedTransform.forward;
			if (GameController.instance.inputService.IsGamepad())
			{
				Vector3 vector2 = InputService.adaptiveControll.Move();
				vector2 = Vector3Extensions.RotateAroundY(vector2, CameraEntity.current.angle);
				// A stick magnitude above 0.2 overrides the facing direction. Otherwise the
				// current forward is kept.
				if (vector2.magnitude > 0.2f)
				{
					vector = vector2;
				}
			}
			else
			{
				Vector3 vector3 = RaycastHelper.RaycastTerrain(Input.mousePosition);
				vector = (vector3 - mover.transform.position).normalized;
			}
			GameObject gameObject2 = FindTargetAdvanced(vector);
			if ((bool)gameObject2)
			{
				// The auto-found target fills an empty choice. It replaces a hovered non-enemy
				// only if it is an enemy that has its own target.
				if (!gameEntity)
				{
					gameEntity = gameObject2.GetGameEntity();
				}
				else if (!(gameEntity is EnemyEntity))
				{
					GameEntity gameEntity2 = gameObject2.GetGameEntity();
					EnemyEntity enemyEntity = gameEntity2 as EnemyEntity;
					if (enemyEntity != null && enemyEntity.IsHaveTarget())
					{
						gameEntity = gameEntity2;
					}
				}
			}
			StopDashCoroutine();
			if (gameEntity == null || !InteractionHelper.IsTargetable(gameEntity, entity))
			{
				if (GameController.instance.inputService.IsGamepad())
				{
					Vector3 vector4 = entity.cachedTransform.forward;
					Vector3 vector5 = InputService.adaptiveControll.Move();
					vector5 = Vector3Extensions.RotateAroundY(vector5, CameraEntity.current.angle);
					if (vector5.magnitude > 0.2f)
					{
						vector4 = vector5;
					}
					// The dash point is placed twice maxDashDistance away, so the dash's distance
					// cap, not the point, ends it: with a maximum of 5 the point is 10 away and
					// the dash stops after 5.
					Vector3 position = vector4 * 10f + entity.cachedTransform.position;
					position = (position - mover.transform.position).normalized * maxDashDistance * 2f + mover.transform.position;
					moveDashCoroutine = entity.StartCoroutine(DashCoroutine(position));
					mover.SetRotateTarget(position, 1);
					return;
				}
				Vector3 vector6 = RaycastHelper.RaycastTerrain(Input.mousePosition);
				vector6 = (vector6 - mover.transform.position).normalized * maxDashDistance * 2f + mover.transform.position;
				moveDashCoroutine = entity.StartCoroutine(DashCoroutine(vector6));
				mover.SetRotateTarget(vector6, 1);
			}
			else
			{
				moveDashCoroutine = entity.StartCoroutine(DashCoroutine(gameEntity));
				mover.SetRotateTarget(gameEntity.transform, 1);
			}
		}

		private void StartFx(string arrayName)
		{
			string[] stringArray = weaponManager.GetCurrent().config.GetStringArray(arrayName);
			// Does nothing when the weapon config has no array under that name or the array is
			// empty.
			if (stringArray != null && stringArray.Length != 0)
			{
				GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank"), stringArray);
				GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank"), stringArray);
			}
		}
	}
}
