/*
 * Base for movement behaviour-tree nodes. It caches the entity's config, locator, weapon manager
 * and relationship component, and offers helpers for subclasses. Running switches between walking
 * and running using separate start and stop distances. Limiter slows the entity as it strays from
 * home or as following time grows, and fails the node once it goes too far from home. CheckIsAngry
 * tells whether a target is the current priority enemy.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Components;
using SydaVio.BTrees;
using Apex.WorldGeometry;
using Apex.PathFinding;
using Apex.Common;
using SydaVio.Main.Helpers;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Entities.Player;


namespace SydaVio.Main.AI.Moving
{
	public class AI_BaseMoveNode : BTNode
	{
		protected EntityConfig				      config;	
		protected CharacterLocator                characterLocator;
		protected WeaponManager                   weaponManager;
		protected RelationshipComponent           relationshipComponent;

		protected bool isRunEnabled;
		/// <summary>
		/// Limiter reads this value; nothing in this class advances it.
		/// </summary>
		protected float timer;

		public AI_BaseMoveNode(GameEntity entity, bool isRunEnabled = true)
			: base (entity)
		{
			config             = entity.config;

			weaponManager      = entity.GetComponent<WeaponManager>();
			characterLocator   = entity.GetComponent<CharacterLocator>();
			relationshipComponent = entity.GetComponent<RelationshipComponent>();

			this.isRunEnabled  = isRunEnabled;
		}

		/// <summary>
		/// Uses two thresholds so the mode does not flicker. With start 10 and stop 4, running
		/// begins beyond 10 units, walking resumes below 4 units, and in between the current mode
		/// is kept. When moveRunSpeed is 0 or less, nothing changes.
		/// </summary>
		protected void Running(GameEntity target)
		{
			float delta = entity.config.GetFloat("moveRunSpeed", 0);

			if(isRunEnabled && delta > 0)
			{
				float distanceStart = entity.config.GetFloat("moveRunDistanceStart", 0);

				float distanceStop = entity.config.GetFloat("moveRunDistanceStop", 0);

				float distance = target.GetEffectiveDistance(entity.gameObject);

				if(entity.GetMoveType() > 0 && distance < distanceStop)
				{
					entity.SetMoveType(0);
					entity.ResetSpeed();
				}
				else if(entity.GetMoveType() < 1 && distance > distanceStart)
				{
					entity.SetMoveType(1);
					entity.SetSpeed(delta);
				}
			}
		}

		protected void Limiter()
		{
		
			// Only the "Place" and "none" home types act; any other value leaves speed and status
			// untouched.
			switch(config.GetString("home_type", "none"))
			{
			case "Place":

				Vector3 charPosition = characterLocator.GetLocation("home");

				
				float currentPositionAndHome = Vector3.Distance(charPosition, entity.transform.position);
				// Below home_min_distance there is no slowdown at all.
				if(currentPositionAndHome >= config.GetFloat("home_min_distance", 0))
				{
					if(currentPositionAndHome > config.GetFloat("home_max_diatance", 0))
					{
						//fail

						status = BTStatus.NODE_FAILURE;
						entity.StopMover();
						relationshipComponent.ClearByType("enemy");

						if(parent != null && parent.parent != null)
						{
							parent.parent.storage["return-home"] = true;
						}
					}
					else
					{
						// The speed factor falls linearly from 1 at the min distance to
						// factor_slowdown at the max distance. With min 10, max 20, slowdown 0.5
						// and a distance of 15, t is 1 - 5/10 = 0.5, so the factor is 0.75.
						float factor = Mathf.Lerp(1, config.GetFloat("factor_slowdown", 0.5f), 1 - (config.GetFloat("home_max_diatance", 0) - currentPositionAndHome) / (config.GetFloat("home_max_diatance", 0) - config.GetFloat("home_min_distance", 0)));

						// The base speed depends on move type: walking uses moverSpeed and running
						// uses moveRunSpeed.
						float speed = Mathf.Abs(entity.GetMoveType()) < 0.01f ? config.GetFloat("moverSpeed", 0) : config.GetFloat("moveRunSpeed", 0);

						entity.SetSpeed(speed * factor);
					}
				}
				// Here the time spent following plays the role distance plays above. With defaults
				// 5 and 10, a timer of 7.5 gives a factor of 0.75. Mathf.Lerp clamps, so past 10
				// the factor stays at factor_slowdown.
				break;case "none":

				if(timer >= config.GetFloat("following_time_min", 5))
				{
					float factor = Mathf.Lerp(1, config.GetFloat("factor_slowdown", 0.5f), 1 - (config.GetFloat("following_time_max", 10) - timer) / (config.GetFloat("following_time_max", 10) - config.GetFloat("following_time_min", 5)));
					float speed = Mathf.Abs(entity.GetMoveType()) < 0.01f ? config.GetFloat("moverSpeed", 0) : config.GetFloat("moveRunSpeed", 0);
					entity.SetSpeed(speed * factor);

					// The home location is overwritten with the current position on every call
					// once the minimum time is reached.
					characterLocator.AddLocation("home", entity.transform.position);
				}

				break;

			}
		}

		protected bool CheckIsAngry(GameEntity target)
		{
			// Matching is by GUID, not by object reference.
			return relationshipComponent.GetPriorityEnemy() != null && relationshipComponent.GetPriorityEnemy().GUID == target.GUID;
		}


	}
}
