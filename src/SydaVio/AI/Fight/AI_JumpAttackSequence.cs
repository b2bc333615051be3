/*
 * Drives a jump attack at range. After the reload check and target pick, it sends an intent at the
 * target unless one with the current weapon's intent_tag already exists, then switches to the jump
 * weapon. It continues only while the target is farther than that weapon's attack distance. It
 * then waits, moves toward the target, needs a raycast hit along the flat direction within that
 * distance, and runs AI_MakeJump, a random wait and a reload. The intent it sent is kept in
 * intentData and withdrawn by Stop, which GetRandomReloadTimeout calls when the reload starts.
 */
using SydaVio.AI.Moving;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Helpers;
using System.Xml;
using UnityEngine;

namespace SydaVio.AI.Fight
{
    public class AI_JumpAttackSequence : BTSequence
    {
        private WeaponManager weaponManager;
        private IntentHandler intentHandler;
        /// <summary>
        /// Owned by this sequence: set when the intent is sent and cleared after RemoveIntent in
        /// Stop.
        /// </summary>
        private IntentData intentData;
        private IntentSender intentSender;

        public AI_JumpAttackSequence(GameEntity entity) : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
            intentHandler = entity.GetComponent<IntentHandler>();
            intentSender = entity.GetComponent<IntentSender>();
        }

        public override void SetXML(XmlNode mnode)
        {
            base.SetXML(mnode);

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, (GameEntity gameEntity, BTNode node)=>
                {
                    return CheckReload();
                }),
                new AI_GetEnemyTarget(entity),
                new BTConditionalNode(entity, (GameEntity gameEntity, BTNode node) =>
                {
                    // This runs before AI_SelectWeapon, so the intent_tag comes from whichever
                    // weapon is current at this point.
                    if (HaveIntent()) return false;

                    intentData = new IntentData(storage["target"] as GameEntity, entity, weaponManager.GetCurrent().config.GetString("intent_tag", ""));
                    intentSender.SendIntent(intentData);
                    return true;
                }),
                new AI_SelectWeapon(entity, GetConfigString("jumpWeapon")),
                new BTConditionalNode(entity, (GameEntity baseEntity, BTNode node)=>
                {
                    GameEntity target = storage["target"] as GameEntity;
                    if (target == null)
                    {
                        return false;
                    }

                    float distance = baseEntity.GetEffectiveDistance(target.gameObject);
                    // Passes only when the target is strictly beyond attack range; a target
                    // already in reach stops the sequence here.
                    return  distance > weaponManager.GetCurrent().GetAttackDistance();
                }),

                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),

                new AI_MoveToTarget(entity),
                new BTConditionalNode(entity, (GameEntity gameEntity, BTNode node) =>
                {
                    if (!storage.Contains("target"))
                    {
                        return false;
                    }

                    GameEntity target = storage["target"] as GameEntity;
                    if (target == null)
                    {
                        return false;
                    }

                    // Height is dropped so the raycast runs horizontally toward the target.
                    Vector3 direction = target.transform.position - entity.transform.position;
                    direction.y = 0f;
                    direction.Normalize();

                    return RaycastHelper.Raycast(entity, direction, weaponManager.GetCurrent().GetAttackDistance());
                }),

                new AI_MakeJump(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout),

                new AI_DynamicReload(entity, GetRandomReloadTimeout)
            };
            SetParentToChilds();
        }

        private bool HaveIntent()
        {
            return intentHandler.HaveIntent(new string[] { weaponManager.GetCurrent().config.GetString("intent_tag", "") });
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        public override bool RequestInterrupt()
        {
            if (!CheckReload())
            {
                return false;
            }

            if (HaveIntent())
            {
                return false;
            }

            GameEntity target = entity.GetPriorityEnemy();
            if (target == null)
            {
                return false;
            }

            float distance = entity.GetEffectiveDistance(target.gameObject);
            // Reach is read for jumpWeapon by name, whatever weapon is current. With a reach of 6,
            // a target at 4 is refused and one at 8 is accepted.
            if (weaponManager.GetWeaponAttackDistance(GetConfigString("jumpWeapon")) > distance)
            {
                return false;
            }

            return true;
        }

        private float GetRandomPrepareTimeout()
        {
            return Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
        }

        private float GetRandomAttackTimeout()
        {
            return Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
        }

        private float GetRandomReloadTimeout()
        {
            // Stop runs as soon as the reload length is requested, clearing the target and
            // withdrawing the intent. The bounds are then read from the weapon current at that
            // moment.
            Stop();
            return Random.Range(weaponManager.GetCurrent().config.GetFloat("minReloadTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxReloadTimeout", 1f));
        }

        public override void Stop()
        {
            storage["target"] = null;

            if (intentData != null)
            {
                intentSender.RemoveIntent(intentData);
                intentData = null;
            }
        }
    }
}
