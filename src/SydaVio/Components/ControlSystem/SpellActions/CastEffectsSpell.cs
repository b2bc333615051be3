/*
 * Casts an area spell. It plays a configured animation and shows a pooled "distance" projector
 * ring around the player while the spell runs. On the configured animation event it damages
 * entities within the spell radius. Radius and weapon can be overridden per detail type through
 * mechMakerComponent, with plain config values as the fallback. OnStopRunning returns the ring to
 * the pool, so the next start fetches a new one.
 */
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Main.Helpers;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.SpellActions
{
	public class CastEffectsSpell : SpellAction
	{
		private bool isStarted;

		/// <summary>
		/// Damage radius in world units. The ring is drawn one unit larger, e.g. distance 5 gives
		/// orthographicSize 6.
		/// </summary>
		private float distance;

		private GameObject radiusGameobject;

		public CastEffectsSpell(string name, string path, CharacterEntity characterEntity)
			: base(name, path, characterEntity)
		{
			isStarted = false;
			distance = mechMakerComponent.GetConfigDetailFloatValue("castSpellDistance", config.GetString("detail_type", ""), config.GetFloat("distance", 0f));
			weapon = characterEntity.gameObject.LoadWeaponByName(mechMakerComponent.GetConfigDetailStringValue("castSpellWeapon", config.GetString("detail_type", ""), config.GetString("weapon", "")), config.GetString("weaponPath", ""));
		}

		public override void OnStartRunning()
		{
			AddDuringEffect();
			AddSelfEffect();
			animator.CrossFadeIfExist(config.GetString("animationName", ""), 0f, 0);
			// Steps the animator by 0.01 seconds so the crossfade is applied before Update first
			// checks the state tag.
			animator.Update(0.01f);
			isStarted = true;
			if (radiusGameobject == null)
			{
				radiusGameobject = GameController.instance.pooler.Fetch("distance", true);
			}
			radiusGameobject.GetComponent<Projector>().orthographicSize = distance + 1f;
			// Parented to the player entity and placed 2 units above the caster. It is turned 90
			// degrees about X so the projector faces straight down.
			radiusGameobject.transform.parent = GameController.instance.playerEntity.transform;
			radiusGameobject.transform.position = characterEntity.cachedTransform.position + Vector3.up * 2f;
			radiusGameobject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			radiusGameobject.SetActive(true);
			base.OnStartRunning();
		}

		public override void OnStopRunning()
		{
			base.OnStopRunning();
			RemoveDuringEffect();
			if (radiusGameobject != null)
			{
				GameController.instance.pooler.Release(radiusGameobject);
				radiusGameobject = null;
			}
		}

		public override void OnEvent(object data)
		{
			if (data.ToString() == config.GetString("event", ""))
			{
				Punch();
			}
		}

		public void Punch()
		{
			// Looks in a full 360-degree sector out to the spell radius. An empty tagFilter lets
			// every found entity through. Nothing is sent while no weapon is loaded.
			GameEntity[] rangedEntities = DamageSenderHelper.GetRangedEntities(characterEntity, 360f, 1f, distance);
			for (int i = 0; i < rangedEntities.Length; i++)
			{
				string tagFilter = config.GetString("tagFilter", "");
				if ((string.IsNullOrEmpty(tagFilter) || rangedEntities[i].CheckType(tagFilter)) && !(weapon == null))
				{
					damageProcessor.SendDamage(rangedEntities[i], weapon.GetDamageBlock(0, false), null);
				}
			}
		}

		public override bool Update()
		{
			// Ends once layer 0 leaves the state tagged with config "tag"; isStarted keeps it from
			// ending before OnStartRunning has run.
			return !animator.GetCurrentAnimatorStateInfo(0).IsTag(config.GetString("tag", "")) && isStarted;
		}
	}
}
