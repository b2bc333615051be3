/*
 * A weapon that feeds a single entity. The attack range is read from the config's 'range' at
 * construction and again whenever the database reloads. Each animation attack notifies an IEatable
 * target, with the shooter as the eater, then sends that punch's damage block through the
 * shooter's DamageProcessor, and always reports success.
 */
using System.Collections;
using SydaVio.Interfaces;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Extensions;
using SydaVio.DamageSystem.Components;
using SydaVio.Helpers;

namespace SydaVio.Components.Weapons
{
    public class FoodWeapon : Weapon
    {
        protected float attackRange;

        public FoodWeapon(XmlSectionAccessor config, GameEntity entity, Hashtable data) : base(config, entity, data)
        {
            attackRange = config.GetFloat("range");
        }

        public FoodWeapon(XmlSectionAccessor config, GameEntity entity) : base(config, entity)
        {
            attackRange = config.GetFloat("range");
        }

        public override void OnDatabaseReloaded()
        {
            base.OnDatabaseReloaded();
            attackRange = config.GetFloat("range");
        }

        public override bool OnAnimationAttack(int punchIndex = 0, UnityEngine.Vector3 targetPoint = default(UnityEngine.Vector3), GameEntity onlyForEntity = null, bool isImproved = false, bool showMiss = false)
        {
            // The base call gets a zero point and no entity; only the punch index is passed on.
            base.OnAnimationAttack(punchIndex, new UnityEngine.Vector3(), null);

            if (onlyForEntity != null)
            {
                var eatable = onlyForEntity.GetComponent<IEatable>();
                if (eatable != null) eatable.OnEat(sourceEntity);
            }

            sourceEntity.GetComponent<DamageProcessor>().SendDamage(onlyForEntity, GetDamageBlock(punchIndex), null);

            return true;
        }

        public float GetAttackRange()
        {
            return attackRange;
        }
    }
}
