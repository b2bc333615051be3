/*
 * Sequence node whose children are built in code when configured: get an enemy target, select a
 * weapon, turn the turret, attack, then wait a random timeout. RequestInterrupt reports whether
 * the entity has a target and sleeps half a second when it has none.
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
using SydaVio.AI.Targeting;
using SydaVio.Main.AI.Interacting;
using SydaVio.AI.Timeout;
using SydaVio.Components.Weapons;


namespace SydaVio.Main.AI.Turret
{
	public class AI_TurretAttackSequence : BTSequence
	{
		WeaponManager        weaponManager;

		public AI_TurretAttackSequence(GameEntity entity)
			: base (entity)
		{
			weaponManager = entity.GetComponent<WeaponManager>(); 
		}

		public override void SetXML(XmlNode node)
		{
			base.SetXML(node);

		
			// The child array is assigned after base.SetXML, so these five nodes always run in
			// this order.
			childNodes = new BTNode[]
			{
				new AI_GetEnemyTarget(entity),
				new AI_WeaponSelection(entity),

				new AI_TurretRotate(entity),
				new AI_TurretAttack(entity),

				new AI_RandomTimeout(entity, GetRandomAttackTimeout),
			};


			SetParentToChilds();
		}

		public override bool RequestInterrupt()
		{
			if(!entity.IsHaveTarget())
			{
				Sleep(0.5f);
			}
			return entity.IsHaveTarget();
		}

		float GetRandomAttackTimeout()
		{
			// A fresh wait is drawn from the current weapon's minAttackTimeout to maxAttackTimeout
			// range (defaults 0 and 1), and the timeout node calls this when it needs a value.
			return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1));
		}
	}
}
