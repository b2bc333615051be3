/*
 * Builds the behaviour-tree sequence for a molotov attack and decides when it may start. The
 * children run in order: a reload check, target selection, claiming an intent on the target,
 * weapon selection, a distance window, turning, a random wind-up, the throw, a reload and a random
 * cool-down. RequestInterrupt repeats the gating checks without writing any state. Shared storage
 * holds the target and also the reload stamp and delay written by a global-event handler, so a
 * throw by another entity raising the same event name resets this entity's cool-down.
 */
using System;
using System.Xml;
using UnityEngine;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.BTrees;
using SydaVio.Main.AI.RootMotion;

namespace SydaVio.AI.Custom.RetkinMace
{
    public class AIRM_MolotovAttackSequence : BTSequence
    {
        WeaponManager weaponManager;
        IntentHandler intentHandler;
        /// <summary>
        /// Intent sent by the intent-claiming child, kept so Stop can withdraw it; null when none
        /// is held.
        /// </summary>
        IntentData intentData;
        IntentSender intentSender;

        public AIRM_MolotovAttackSequence(GameEntity entity) : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
            intentHandler = entity.GetComponent<IntentHandler>();
            intentSender = entity.GetComponent<IntentSender>();
        }

        public override void SetXML(XmlNode xmlNode)
        {
            base.SetXML(xmlNode);

            // Attached on each SetXML call; it fires for every entity raising this event, this one
            // included, hence the sender check below.
            GlobalEvents.AttachToEvent(GetConfigString("event_name"), (string name, object[] objects) =>
            {
                var targetGameEntity= (objects[0] as GameEntity);

                // Skips only when the sender is this entity; a sender that is not a GameEntity
                // still resets the cool-down.
                if((targetGameEntity != null) && (targetGameEntity.gameObject == entity.gameObject))
                {
                    return;
                }

                storage["reloadTime"] = GameController.instance.gameTime;
                // Delay is drawn from the current weapon's reload range, with the maximum
                // defaulting to 1 when unset.
                storage["reloadTimeout"] = UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minReloadTimeout"), weaponManager.GetCurrent().config.GetFloat("maxReloadTimeout", 1f));
            });

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity,(gameEntity,node) => CheckReload()),
                new AI_GetEnemyTarget(entity),
                new BTConditionalNode(entity, (gameEntity, node) =>
                {
                    // Fails while the intent handler already reports an intent with this tag;
                    // otherwise claims one against the chosen target and records it for Stop.
                    if(HaveIntent())
                    {
                        return false;
                    }

                    intentData = new IntentData(storage["target"] as GameEntity, entity, GetConfigString("intent_tag"));
                    intentSender.SendIntent(intentData);

                    return true;
                }),
                new AI_SelectWeapon(entity, GetConfigString("weaponName")),
                new BTConditionalNode(entity, (baseEntity, node) =>
                    {
                        var target = (storage["target"] as GameEntity);

                        if (target == null)
                            return false;

                        var distance = (float) baseEntity.GetEffectiveDistance(target.gameObject);

                        // Both bounds are exclusive; e.g. with min 3 and max 12, a distance of 3
                        // fails and 3.1 passes.
                        return (distance > GetConfigFloat("minAttackDistance")) && (distance < GetConfigFloat("maxAttackDistance"));
                    }
                ),
                new AIRM_TurnToTarget(entity),
                
                new AI_RandomTimeout(entity,GetRandomPrepareTimeout),
                new AIRM_MolotovAttack(entity),
                new AI_StartReload(entity,GetRandomReloadTimeout),
                new AI_RandomTimeout(entity,GetRandomAttackTimeout),
            };

            // Must follow the child list assignment so the new children get this sequence as
            // parent and read its storage.
            SetParentToChilds();
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        bool HaveIntent()
        {
            return intentHandler.HaveIntent(new string[] { GetConfigString("intent_tag") });
        }

        public override bool RequestInterrupt()
        {
            if(!CheckReload())
            {
                return false;
            }

            if (HaveIntent())
            {
                return false;
            }

            var enemy = entity.GetPriorityEnemy();

            if (enemy == null)
            {
                return false;
            }

            if (!entity.IsHaveTarget())
            {
                return false;
            }
            
            var distance = (float) entity.GetEffectiveDistance(entity.GetPriorityEnemy().gameObject);

            // These bounds are inclusive, unlike the child condition, so a distance exactly at min
            // or max passes here but fails inside the sequence.
            if ((distance < GetConfigFloat("minAttackDistance")) || (distance > GetConfigFloat("maxAttackDistance")))
            {
                return false;
            }
            
            return true;
        }

        float GetRandomPrepareTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout"), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
        }

        float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout"), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
        }

        /// <summary>
        /// Each call runs Stop first, clearing the stored target and withdrawing any held intent
        /// before the reload delay is drawn.
        /// </summary>
        float GetRandomReloadTimeout()
        {
            Stop();
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minReloadTimeout"), weaponManager.GetCurrent().config.GetFloat("maxReloadTimeout", 1f));
        }

        /// <summary>
        /// Clears only the target and the intent; the reload keys stay in storage for the reload
        /// check.
        /// </summary>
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
