/*
 * Behaviour-tree node that turns the turret's rotating part toward parent.storage["target"],
 * offset by the configured angle. It succeeds once the part faces that direction. The first visit
 * looks up the part by configured name, and later visits ease toward the aim. A missing or null
 * target fails the node and sleeps the parent for one second.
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


namespace SydaVio.Main.AI.Turret
{
	public class AI_TurretRotate : BTNode
	{
		Transform rotateTransform;

		public AI_TurretRotate(GameEntity entity)
			: base (entity)
		{
		}

		public override void Visit()
		{
			if(!parent.storage.ContainsKey("target"))
			{
				status = BTStatus.NODE_FAILURE;
				parent.Sleep(1.0f);
				return;
			}

			GameEntity target = parent.storage["target"] as GameEntity;
		
			if(target == null)
			{
				status = BTStatus.NODE_FAILURE;
				parent.Sleep(1.0f);
				return;
			}


			switch(status)
			{
			case BTStatus.NODE_READY:


				rotateTransform = entity.cachedTransform.AdvancedFind(GetConfigString("rotateTransform"));

				status = BTStatus.NODE_RUNNING;
				break;
			case BTStatus.NODE_RUNNING:
				
				//look at target
				LookAtTarget(target);
				
				break;
			}
		}

		void LookAtTarget(GameEntity target)
		{
			Vector3 d = target.cachedTransform.position - entity.cachedTransform.position;
			d.y = 0;
			d.Normalize();

			// Time.deltaTime * 10 closes about a sixth of the remaining gap per frame at 60 fps.
			Quaternion q = Quaternion.Lerp(rotateTransform.rotation, Quaternion.Euler(0, GetConfigFloat("angle"), 0) * Quaternion.LookRotation(d), Time.deltaTime * 10);
			rotateTransform.rotation = q;


			Vector3 a1 = q.eulerAngles;
			Vector3 a2 = (Quaternion.Euler(0, GetConfigFloat("angle"), 0) * Quaternion.LookRotation(d)).eulerAngles;

			// The Euler angle triples are compared by squared difference. A threshold of 0.1
			// allows about 0.32 degrees when only one axis differs.
			if((a1 - a2).sqrMagnitude <= 0.1f)
			{
				status = BTStatus.NODE_SUCCESS;
			}
		}
	}
}
