/*
 * Follow node that moves the entity to a point beside the target, using the target's GroupAi
 * attack place, and matches the player's current speed. It reads the target from the parent's
 * storage and refreshes the destination on each running visit. It succeeds once the mover has no
 * target and reports a good request. If the entity falls beyond "teleport_distance", it is
 * teleported near the target. Stop undoes the speed, move type and animation-speed changes made on
 * entry.
 */
using SydaVio;
using SydaVio.BTrees;
using SydaVio.Core;
using UnityEngine;
using Apex.WorldGeometry;
using SydaVio.Components;
using SydaVio.Main.Interfaces;
using Apex.PathFinding;
using Apex.Common;
using SydaVio.Main.AI.GroupAi;
using SydaVio.Entities.Player;
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem;
using SydaVio.Main.AI.Interacting;

namespace SydaVio.Main.AI.Moving
{
	public class AI_FollowingHeroSpeed : AI_Following
	{
		/// <summary>
		/// The player character's mover speed minus 0.1, recomputed on every visit; a player speed
		/// of 6 gives 5.9.
		/// </summary>
		float heroSpeed;
		public AI_FollowingHeroSpeed(GameEntity entity, float distance):base(entity, distance, false)
		{
			
		}
		
		public override void Visit()
		{
			if(!parent.storage.ContainsKey("target"))
			{
				status = BTStatus.NODE_FAILURE;
				if(!(entity is CharacterEntity))
				{
					entity.SetAlwaysVisible(false);
				}
				parent.Sleep(1);
				return;
			}
			
			GameEntity target = parent.storage["target"] as GameEntity;
			
			if(target == null)
			{
				status = BTStatus.NODE_FAILURE;
				if(!(entity is CharacterEntity))
				{
					entity.SetAlwaysVisible(false);
				}
				parent.Sleep(1);
				return;
			}
			
			var player = GameController.instance.playerEntity.GetCurrentCharacter();
			heroSpeed = player.GetComponent<IMover>().GetSpeed()-0.1f;
				
			
			switch(status)
			{
			case BTStatus.NODE_READY:
				// The animation factor is heroSpeed divided by the larger of heroSpeed and the
				// default speed, so it never exceeds 1. A default of 4 with heroSpeed 5.9 gives 1;
				// a default of 8 gives about 0.74.
				float speed = mover.GetDefaultSpeed();
				if(heroSpeed > speed)
				{
					speed = heroSpeed;
				}
				
				entity.GetComponent<AnimationSpeedModifierComponent>().AddSpeedAffector("move","_ai_following_hero_speed",heroSpeed/speed);
				
				status = BTStatus.NODE_RUNNING;
				mover.ResetMoveType();
				mover.ResetSpeed();
				// Takes the direction from the target to its attack place, flattened and
				// normalized, and places the goal 5 units from the target along it. An attack
				// place 2 units east gives a goal 5 units east.
				Vector3 pos = -target.cachedTransform.position + target.GetComponent<GroupAi.GroupAi>().GetAttackPlace(entity).transform.position;
				pos.y = 0;
				pos.Normalize();
				Vector3 attackPos = target.cachedTransform.position + pos*5;
				mover.AddTarget(attackPos, 0.4f);
				if(!(entity is CharacterEntity))
				{
					entity.SetAlwaysVisible(true);
				}
				
				break;
			case BTStatus.NODE_RUNNING:
				mover.SetSpeed(heroSpeed);
				Running(target);
				// Arrival needs both an empty mover target and a good request; otherwise the goal
				// is recomputed, so it tracks the moving target.
				if(!mover.IsHaveTarget() && mover.IsGoodRequest())
				{
					mover.SetRotateTarget(target.transform, 0);
					mover.Stop();
					status = BTStatus.NODE_SUCCESS;
					if(!(entity is CharacterEntity))
					{
						entity.SetAlwaysVisible(false);
					}
					parent.Sleep(1);
				}
				else
				{
					Vector3 pos2 = -target.cachedTransform.position + target.GetComponent<GroupAi.GroupAi>().GetAttackPlace(entity).transform.position;
					pos2.y = 0;
					pos2.Normalize();
					Vector3 attackPos2 = target.cachedTransform.position + pos2*5;
					mover.AddTarget(attackPos2, 0.4f);
				}
			
				// This check runs on every running visit after the arrival test. The entity is
				// teleported by GUID to a position found at "teleport_distance_value" (default 30)
				// from the target.
				if(entity.GetSimpleDistance(target.gameObject)>GetConfigFloat("teleport_distance",50))
				{
					GameController.instance.streamController.TeleportObjectByGUID(entity.GUID, GetAvaliblePosition(target,GetConfigFloat("teleport_distance_value",30f)));
				}
				break;
			}
		}
		
		public override void Stop()
		{
			base.Stop();
			mover.ResetSpeed();
			mover.ResetMoveType();
			entity.GetComponent<AnimationSpeedModifierComponent>().RemoveSpeedAffector("_ai_following_hero_speed");
		}
	}
}
