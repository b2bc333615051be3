/*
 * Boss attack sequence: acquire an enemy, choose a weapon, approach with the root-motion mover,
 * wait a random prepare time, attack, then wait a random cooldown. The children are created in
 * SetXML, not in the constructor, so the node has no children until SetXML runs. It asks to
 * interrupt whenever the entity has a target.
 */
using System;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.AI.Targeting;
using SydaVio.Main.AI.Interacting;
using SydaVio.Components.Weapons;
using UnityEngine;
using SydaVio.AI.Moving;

namespace SydaVio.Main.AI.RootMotion
{
    public class AIRM_BossAttackSequence : BTSequence
    {
        private WeaponManager weaponManager;

        public AIRM_BossAttackSequence(GameEntity entity) : base(entity)
        {
            this.weaponManager = entity.GetComponent<WeaponManager>();
        }


        public override void SetXML(System.Xml.XmlNode node)
        {
            base.SetXML(node);
            // Built after base.SetXML. The timeout delegates read the current weapon's config each
            // time they are called, so they follow the choice made by AI_WeaponSelection.
            childNodes = new BTNode[] {
                new AI_GetEnemyTarget(entity),
                new AI_WeaponSelection(entity),

                new AIRM_MoveToTarget(entity),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),

                new AI_AttackTarget(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout)
            };
            
            SetParentToChilds();
        }

        public override bool RequestInterrupt()
        {
            // With no target, it calls Sleep with half a second and declines to interrupt.
            if (!entity.IsHaveTarget())
                Sleep(.5f);
            return entity.IsHaveTarget();
        }

        private float GetRandomPrepareTimeout()
        {
            // Float Random.Range over the weapon's prepare bounds, defaulting to 0 and 1.
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f),
                weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
        }

        private float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f),
                weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
        }
    }
}
