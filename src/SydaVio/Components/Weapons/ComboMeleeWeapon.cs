/*
 * A melee weapon that reads its reach from the "range" config key, both when built and after a
 * database reload, and exposes it through GetAttackRange. ShowDamageEffect plays the target's
 * configured hit effect at a point on the target's surface facing the attacker. GetRangedEntities
 * narrows the nearby entities to those the source can attack that are within reach and pass an
 * angle-based hit check.
 */
using SydaVio.Extensions;
using SydaVio.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Components.Weapons {
    public class ComboMeleeWeapon : Weapon {

        public ComboMeleeWeapon(Helpers.XmlSectionAccessor config, GameEntity entity) : base(config, entity) {
            attackRange = config.GetFloat("range", 0f);
        }
        public ComboMeleeWeapon(Helpers.XmlSectionAccessor config, GameEntity entity, System.Collections.Hashtable data) : base(config, entity, data) { attackRange = config.GetFloat("range", 0f); }

        public bool isLastPunchMiss = false;
        protected float attackRange = 0f;

        public override void OnDatabaseReloaded() {
            base.OnDatabaseReloaded();
            // Refreshes the cached range after the base reload; without this it would keep the
            // value read at construction, and a missing key yields 0.
            attackRange = config.GetFloat("range", 0f);
        }

        public void ShowDamageEffect(GameEntity target) {
            // The effect starts at the target's mid-height and moves toward the attacker by the
            // target's radius; for example, height 2 and radius 0.5 place it 1 unit up and 0.5
            // units toward the source.
            Vector3 targetPoint = target.transform.position + Vector3.up * target.height / 2f;
            Vector3 distanceDiff = (sourceEntity.transform.position - target.transform.position).normalized;
            targetPoint += distanceDiff * target.radius;

            sourceEntity.gameObject.PlayFX(target.config.GetString("damageFx", "FX_SmokePuff"), targetPoint);
        }

        private GameEntity[] GetRangedEntities(float rangeAngle) {
            // The radius query uses twice the range as a coarse pass, and the effective-distance
            // test below then applies the exact range.
            GameEntity[] entsData = RaycastHelper.GetEntitiesInRadius(sourceEntity.transform.position, GetAttackRange() * 2f);
            List<GameEntity> entities = new List<GameEntity>();
            foreach (var item in entsData) {
                if (item.gameObject != sourceEntity.gameObject && InteractionHelper.IsAttackable(item, sourceEntity)) {
                    if (item.GetEffectiveDistance(sourceEntity.gameObject) <= GetAttackRange()) {
                        if (HitHelper.CheckHitEntity(sourceEntity, item, rangeAngle)) {
                            entities.Add(item);
                        }
                    }
                }
            }

            return entities.ToArray();
        }

        public float GetAttackRange() {
            return attackRange;
        }
    }
}
