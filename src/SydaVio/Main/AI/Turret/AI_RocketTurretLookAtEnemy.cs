/*
 * Behaviour-tree node that keeps a rocket turret aimed at the entity's priority enemy. SetXML
 * finds the rotating part and each attack_place transform by configured name under the entity. On
 * each running visit, the rotating part turns toward the enemy on the horizontal plane and every
 * attack place tilts according to distance. With no target or no priority enemy, the node fails
 * and sleeps a second. RequestInterrupt reports whether the entity has a target and sleeps a
 * second when it has none.
 */
using System;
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
using SydaVio.Main.AI.Moving;
using System.Xml;


namespace SydaVio.Main.AI.Turret
{
	public class AI_RocketTurretLookAtEnemy : BTNode
	{
		Transform rotateTransform;


		string[]  places;
		Transform[] placeTransforms;

		const float minAngle = 0;
		const float maxAngle = -35;
		const float maxDistance = 25;

		public AI_RocketTurretLookAtEnemy(GameEntity entity)
			: base (entity)
		{
		}

		public override void SetXML(XmlNode node)
		{
			base.SetXML(node);

			rotateTransform = entity.cachedTransform.AdvancedFind(GetConfigString("rotateTransform"));
		
			places = GetConfigStringArray("attack_place");
		
			placeTransforms = new Transform[places.Length];

			for(int i = 0; i < placeTransforms.Length; i++)
			{
				placeTransforms[i] = entity.cachedTransform.AdvancedFind(places[i]);
			}
		}

		public override bool RequestInterrupt()
		{
			if(!entity.IsHaveTarget())
			{
				Sleep(1.0f);
			}
			return entity.IsHaveTarget();
		}


		public override void Visit()
		{
			if(!entity.IsHaveTarget())
			{
				status = BTStatus.NODE_FAILURE;
				Sleep(1.0f);
				return;
			}

		
			GameEntity target = entity.GetPriorityEnemy();

			if(target == null)
			{
				status = BTStatus.NODE_FAILURE;
				Sleep(1.0f);
				return;
			}

			switch(status)
			{
			case BTStatus.NODE_READY:
				// The first visit only switches state; aiming starts on the next visit.
				status = BTStatus.NODE_RUNNING;
				break;
			case BTStatus.NODE_RUNNING:
				
				//look at target


				LookAtTarget(target);


				RotateAttackPlace(target);

                break;
            }
			
		}

		void RotateAttackPlace(GameEntity targe)
		{
			float distance = entity.GetEffectiveDistance(targe.gameObject);


			// f runs from 0 at the entity to 1 at maxDistance and beyond. A target 12.5 units away
			// gives 0.5, so the result lies roughly halfway between no tilt and the -35 degree
			// tilt about x.
			float f = Mathf.Clamp01 (distance / maxDistance);

			Quaternion result = Quaternion.Lerp(Quaternion.Euler(0, 0, minAngle), Quaternion.Euler(maxAngle, 0, 0), f);

			for(int i = 0; i < placeTransforms.Length; i++)
			{
				// Lerp by Time.deltaTime closes only a fraction of the remaining gap each frame,
				// about 1/60 at 60 fps, so the tilt eases in.
				Quaternion q = Quaternion.Lerp(placeTransforms[i].localRotation, result, Time.deltaTime);
				placeTransforms[i].localRotation = q;
			}

		}

		void LookAtTarget(GameEntity target)
		{
			Vector3 d = target.cachedTransform.position - entity.cachedTransform.position;
			// Height is removed so the turret only yaws toward the target.
			d.y = 0;
			d.Normalize();

			Quaternion q = Quaternion.Lerp(rotateTransform.rotation, Quaternion.LookRotation(d), Time.deltaTime);
			rotateTransform.rotation = q;


		}
	}
}
