/*
 * Weapon that runs base attack handling, always with default target, entity and flags, then spawns
 * a stomper bomb aimed at a point raised by heightOffset, default 1.
 */
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Components.Weapons.Custom
{
    /// <summary>
    /// Конфигурация:
    /// heightOffset - смещение точки попадания по высоте
    /// </summary>
    public class StomperSpellWeapon : Weapon
    {
        public StomperSpellWeapon(XmlSectionAccessor config, GameEntity entity) : base(config, entity)
        {

        }

        public override bool OnAnimationAttack(int punchIndex = 0, Vector3 targetPoint = default(Vector3), GameEntity onlyForEntity = null, bool isImproved = false, bool showMiss = false)
        {
            base.OnAnimationAttack(punchIndex, default(Vector3), null, false, false);
            // Without a target entity no bomb is spawned; punch index 0 aims at that entity's
            // position, any other index at targetPoint.
            if (null == onlyForEntity)
                return true;
            GameObject bomb = new GameObject("stomper_spell");
            if (punchIndex == 0)
                bomb.AddComponent<StomperBomb>().Shoot(sourceEntity, this, onlyForEntity.transform.position + Vector3.up * config.GetFloat("heightOffset", 1));
            else
                bomb.AddComponent<StomperBomb>().Shoot(sourceEntity, this, targetPoint + Vector3.up * config.GetFloat("heightOffset", 1));
            return true;
        }
    }
}
