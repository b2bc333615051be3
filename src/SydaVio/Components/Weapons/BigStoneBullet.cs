/*
 * Replaces the grenade explosion with an effect only. It reads the throw_spell_fx_prefab name from
 * the thrower's mech body config, fetches that effect from the pool, and places it at terrain
 * height under the bullet. After five seconds it returns the effect to the pool.
 */
using System.Collections;

using UnityEngine;

using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Components.Character;
using SydaVio.Entities.Camera;

namespace SydaVio.Components.Weapons
{
	public class BigStoneBullet : Grenade 
	{
		protected override IEnumerator Explotion()
		{
			// Effect
			MechMakerComponent mechMakerComponent = sourceEntity.GetComponent<MechMakerComponent>();
			IniSectionAccessor config = GameController.Service<MechDetailService>().GetConfig(mechMakerComponent.MechType, mechMakerComponent.GetBodyDetail().sub_type, "Body");
			GameObject fxGameObject = GameController.instance.pooler.Fetch(config.GetString("throw_spell_fx_prefab", "FX_ThrowStoneShardsBase"), true);
			fxGameObject.transform.parent = CameraEntity.current.cachedTransform.parent;
            float y = GameController.instance.worldFacade.GetHeight(cachedTransform.position.x, cachedTransform.position.z);
            fxGameObject.transform.position = new Vector3(cachedTransform.position.x, y, cachedTransform.position.z);
			yield return new WaitForSeconds(5.0f);
			GameController.instance.pooler.Release(fxGameObject);
			yield break;
		}
	}
}
