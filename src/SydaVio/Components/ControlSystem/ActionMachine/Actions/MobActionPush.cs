/*
 * Knocks a mob back, away from the point its damage came from. OnStartRunning works out a
 * horizontal unit direction from the damage block's source or options and starts the "Push"
 * animation. FixedUpdate then drives the entity along that direction every physics step, at a
 * speed shaped by the animator. Update ends the action once "Push" has been entered and left. A
 * "landed" animation event spawns an effect named after the current room's group, and
 * OnStopRunning restores speed and, for enemies, the "Enemy" layer.
 */
using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Main.Services;
using SydaVio.WorldGenerator.Containers;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
	public class MobActionPush : BaseAction
	{
		private Animator animator;

		private DamageBlock damageBlock;

		private Vector3 direction;

		/// <summary>
		/// Default of 10 units, replaced by the entity config's "pushSpeed" value when it is
		/// present.
		/// </summary>
		private float pushSpeed = 10f;

		private bool isAnimationStarted;

		private GameEntity entity;

		public MobActionPush(GameObject obj, DamageBlock damageBlock) : base(6, false, "push")
		{
			animator = obj.GetComponent<Animator>();
			entity = obj.GetGameEntity();
			pushSpeed = entity.config.GetFloat("pushSpeed", pushSpeed);
			this.damageBlock = damageBlock;
			exclusive = true;
		}

		public override void OnStartRunning()
		{
			base.OnStartRunning();
			entity.gameObject.ClearTrails();
			entity.StopMover();
			// The push origin is the damage source's position. With no source entity it is a point
			// one unit in front of the mob, so the mob is pushed backwards.
			Vector3 vector = (!(damageBlock.GetSourceEntity() != null)) ? (entity.transform.position + entity.transform.forward) : damageBlock.GetSourceEntity().transform.position;
			// Only the first damage entry's options are read. An "epicenter" option replaces the
			// origin with a position parsed from its string.
			if (damageBlock.GetDamage(0).IsContainOption("epicenter"))
			{
				vector = damageBlock.GetDamage(0).GetOption("epicenter").GetFromString();
			}
			// Both points are flattened to y = 0, so the push stays on the ground plane whatever
			// the heights.
			vector.y = 0f;
			Vector3 vector2 = entity.cachedTransform.position;
			vector2.y = 0f;
			// If the origin and the mob coincide within 0.01, a random horizontal direction is
			// used. Otherwise the mob moves away from the origin: with the origin at (0,0,0) and
			// the mob at (3,0,4), the direction (3,0,4) normalizes to (0.6,0,0.8).
			if (Vector3.Distance(vector, vector2) < 0.01f)
			{
				direction = Random.insideUnitSphere;
				direction.y = 0f;
			}
			else
			{
				direction = vector2 - vector;
			}
			// "directionangle" recomputes the away vector from the positions and turns it about Y
			// by the parsed angle. float.Parse throws if the option is not a number.
			if (damageBlock.GetDamage(0).IsContainOption("directionangle"))
			{
				float y = float.Parse(damageBlock.GetDamage(0).GetOption("directionangle"));
				direction = vector2 - vector;
				direction = Vector3Extensions.RotateAroundY(direction, y);
			}
			direction.Normalize();
			// "HornerAngleAttack" adds a further yaw, in degrees, to the already normalized
			// direction.
			if (damageBlock.GetDamage(0).IsContainOption("HornerAngleAttack"))
			{
				direction = Quaternion.Euler(new Vector3(0f, float.Parse(damageBlock.GetDamage(0).GetOption("HornerAngleAttack")), 0f)) * direction;
			}
			isAnimationStarted = false;
			animator.CrossFadeIfExist("Push", 0f);
			entity.cachedTransform.AudioPostEvent("Play_" + entity.GetSoundKey() + "_GetPush");
		}

		public override void OnStopRunning()
		{
			base.OnStopRunning();
			entity.StopMover();
			entity.ResetSpeed();
			// The layer is reset only when the entity is an EnemyEntity.
			if ((bool)(entity as EnemyEntity))
			{
				entity.gameObject.layer = LayerMask.NameToLayer("Enemy");
			}
		}

		public override bool Update()
		{
			if (!isAnimationStarted && animator.GetCurrentAnimatorStateInfo(0).IsName("Push"))
			{
				isAnimationStarted = true;
			}
			return isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsName("Push");
		}

		public override void FixedUpdate()
		{
			// The entity faces back toward the origin while moving along the direction, so it
			// slides backwards.
			entity.SetRotateTarget(Quaternion.LookRotation(-direction), 0);
			float b = 1f;
			if (entity.IsAnimatorParameterExists("speed_curve"))
			{
				b = animator.GetFloat("speed_curve");
			}
			// With root motion on, the full pushSpeed is used. Otherwise "speed_curve" scales it,
			// so a curve value of 0.5 with pushSpeed 10 gives a speed of 5.
			float num = (!animator.applyRootMotion) ? b : 1f;
			entity.SetSpeed(num * pushSpeed);
			entity.SetInput(direction);
		}

		public override void OnEvent(object evdata)
		{
			// Only the exact string "landed" triggers the effect, and nothing happens when the
			// room lookup returns no group.
			if (!(string.IsNullOrEmpty(evdata as string)) && !(evdata as string != "landed"))
			{
				string roomName = GetRoomName();
				if (!string.IsNullOrEmpty(roomName))
				{
					StartFx(roomName + "_pushFX");
				}
			}
		}

		/// <summary>
		/// Looks up the room under the entity's x/z position and returns its group, or null outside
		/// any room.
		/// </summary>
		private string GetRoomName()
		{
			float x = entity.cachedTransform.position.x;
			float z = entity.cachedTransform.position.z;
			WorldRoom room = GameController.instance.worldFacade.roomDistribution.GetRoom(x, z);
			if (room != null)
			{
				return room.GetGroup();
			}
			return null;
		}

		private void StartFx(string mName)
		{
			// Attaches the named effect from the entity's "fxBank" and then detaches it within the
			// same call.
			GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank"), new string[] { mName });
			GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank"), new string[] { mName });
		}
	}
}
