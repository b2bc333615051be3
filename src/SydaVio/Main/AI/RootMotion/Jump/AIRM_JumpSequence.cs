/*
 * Jump attack sequence configured from XML keys: event_name, intent_tag, weaponName,
 * minAttackDistance and maxAttackDistance. Before jumping, it sends an intent for the target and
 * refuses while the IntentHandler already holds that tag. It also fires event_name, and every
 * other entity listening on that event starts its own reload window in storage. Once running it
 * cannot be interrupted. Stop, which is also called when the reload time is drawn, clears the
 * stored target and withdraws the intent.
 */
using System;
using SydaVio.AI.Moving;
using SydaVio.AI.Timeout;
using SydaVio.Core;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using UnityEngine;
using SydaVio.AI.Targeting;

namespace SydaVio.Main.AI.RootMotion.Jump
{
    public class AIRM_JumpSequence : BTSequence
    {
        private WeaponManager weaponManager;
        private IntentHandler intentHandler;

        public AIRM_JumpSequence(GameEntity entity) : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
            intentHandler = entity.GetComponent<IntentHandler>();
            intentSender = entity.GetComponent<IntentSender>();
        }
        /// <summary>
        /// The intent currently sent by this entity, or null. Stop uses it to remove that intent.
        /// </summary>
        private IntentData intentData;
        private IntentSender intentSender;

        public override void SetXML(System.Xml.XmlNode mnode)
        {
            base.SetXML(mnode);

            
            // The listener ignores this entity's own event. For any other sender, it records the
            // current game time and a random reload length. Those two values are the reloadTime
            // and reloadTimeout keys in storage.
            GlobalEvents.AttachToEvent(
                GetConfigString("event_name"),
                (name, objects) =>
                {
                    var entity = objects[0] as GameEntity;
                    if(entity != null && entity.gameObject == this.entity.gameObject) 
                        return;

                    storage["reloadTime"] = GameController.instance.gameTime;
                    storage["reloadTimeout"] = UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minReloadTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxReloadTimeout", 1f));
                });

            // Children in order: reload gate, enemy target, intent claim, weapon selection,
            // distance window with event, turn, prepare wait, attack, reload start, cooldown.
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, (gameEntity, node) => CheckReload()),
                
                new AI_GetEnemyTarget(entity),

                new BTConditionalNode(entity, (gameEntity, node) =>
                {
                    // Fails while this tag's intent is already held. Otherwise it sends a new
                    // intent for the stored target and keeps it in intentData.
                    if (HaveIntent())
                        return false;

                    intentData = new IntentData(storage["target"] as GameEntity, entity, GetConfigString("intent_tag"));
                    intentSender.SendIntent(intentData);
                    return true;
                }),

                new AI_SelectWeapon(entity, GetConfigString("weaponName")),

                new BTConditionalNode(entity, (baseEntity, node) =>
                {
                    var target = storage["target"] as GameEntity;

                    if (target == null)
                        return false;
                    
                    var distance = baseEntity.GetEffectiveDistance(target.gameObject);
                    // The window is strict on both ends. Example: min 5, max 12: a distance of 8
                    // passes, while 5 or 12 fail.
                    var result = distance > GetConfigFloat("minAttackDistance") && distance < GetConfigFloat("maxAttackDistance");

                    // Announces the jump so other listeners enter reload. This entity's own
                    // listener skips it.
                    if (result)
                        GlobalEvents.Execute(GetConfigString("event_name"), entity);
                    return result;
                }),

                new AIRM_TurnToTarget(entity),

                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),

                new AI_AttackTarget(entity),
                
                new AI_StartReload(entity, GetRandomReloadTimeout),
                
                new AI_RandomTimeout(entity, GetRandomAttackTimeout),
                
            };

            SetParentToChilds();
        }

        private bool HaveIntent()
        {
            return intentHandler.HaveIntent(GetConfigString("intent_tag"));
        }

        public override bool CanInterrupt()
        { 
             // Once started, the jump sequence refuses interruption.
             return false;
        }

        /// <summary>
        /// Asks to run only if every check passes, in this order: CheckReload, no intent held, a
        /// priority enemy exists, the entity has a target, and the enemy's distance lies within min
        /// and max.
        /// </summary>
        public override bool RequestInterrupt()
        {
            if (!CheckReload())
                return false;
            
            if (HaveIntent())
                return false;

            var enemy = entity.GetPriorityEnemy();

            if (enemy == null)
                return false;
            
            if (!entity.IsHaveTarget())
            {
                return false;
            }

            var distance = entity.GetEffectiveDistance(entity.GetPriorityEnemy().gameObject);
            if (distance < GetConfigFloat("minAttackDistance") ||
                distance > GetConfigFloat("maxAttackDistance"))
            {
                return false;
            }

            return true;
        }

        private float GetRandomPrepareTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
        }
        
        private float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
        }

        /// <summary>
        /// AI_StartReload gets its length here. Calling Stop first clears the target and withdraws
        /// the intent before the final cooldown.
        /// </summary>
        private float GetRandomReloadTimeout()
        {
            Stop();
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minReloadTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxReloadTimeout", 1f));
        }

        /// <summary>
        /// Safe to call twice: the intent is removed only while intentData is non-null, then it is
        /// cleared.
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
