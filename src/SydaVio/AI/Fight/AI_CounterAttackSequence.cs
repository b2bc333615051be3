/*
 * A behaviour-tree sequence that counterattacks when an intent of the configured kinds targets the
 * entity. The condition picks the nearest intent's source and puts the intent and that source into
 * storage as "intent" and "target". The following steps block, switch to the counterattack weapon,
 * attack and then wait a random time read from the now-current weapon. The sequence has its own
 * reload check on the "reloadTime" and "reloadTimeout" storage entries and requests interrupts
 * under the same intent, target and reload conditions.
 */
using SydaVio.AI.Fight.block;
using SydaVio.AI.Moving;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using UnityEngine;
using SydaVio.AI.Timeout;
using SydaVio.Core;
using SydaVio.Helpers;
	
namespace SydaVio.AI.Fight
{
    public class AI_CounterAttackSequence : BTSequence
    {
        private IntentHandler intentHandler;
        
        private WeaponManager weaponManager;

        public AI_CounterAttackSequence(GameEntity entity) : base(entity, null)
        {
            intentHandler = entity.GetComponent<IntentHandler>();
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void SetXML(System.Xml.XmlNode node)
        {
            base.SetXML(node);

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity,((a, b) =>
                {
                    // counterattack_percent is a fraction scaled by 100 before the roll, with a
                    // default of 1, which becomes 100.
                    if (CheckIntent() && entity.IsHaveTarget() && MathfHelper.Chance(GetConfigFloat("counterattack_percent", 1f) * 100) && CheckReload())
                    {
                        var intents = intentHandler.GetOnMeIntents(GetConfigStringArray("counterattack_intent"));

                        // Finds the intent whose source is nearest by effective distance; an empty
                        // list leaves index at -1 and the condition fails.
                        float lastDist = float.MaxValue;
                        int index = -1;
                        
                        for (int i = 0; i < intents.Count; i++)
                        {
                            float dist = entity.GetEffectiveDistance(intents[i].GetSource().gameObject);

                            if (dist < lastDist)
                            {
                                index = i;
                                lastDist = dist;
                            }
                        }

                        if (index == -1)
                            return false;
                        
                        storage["intent"] = intents[index];
                        // The intent's source is stored as "target" next to the intent itself.
                        storage["target"] = intents[index].GetSource();
                        
                        return true;
                    }

                    return false;
                })),
                new AI_Block(entity, GetConfigStringArray("counterattack_effect"), GetConfigFloat("counterattack_min_waittimeout", 1f), GetConfigFloat("counterattack_max_waittimeout", 1f), GetConfigFloat("counterattack_reload")),
                new AI_SelectWeapon(entity, GetConfigString("counterattack_weapon")),
                new AI_AttackTarget(entity),
                new AI_RandomTimeout(entity, ()=>
                {
                    // The range is read from whichever weapon is current when this lambda runs,
                    // which after AI_SelectWeapon is the counterattack weapon. Both bounds default
                    // to 1.
                    return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 1f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
                }),
            };

            SetParentToChilds();
        }
        
        /// <summary>
        /// Passes when either storage entry is null; otherwise the elapsed game time must be
        /// strictly greater than the timeout. With reloadTime 10 and reloadTimeout 3, it fails at
        /// 13 and passes at 13.1.
        /// </summary>
        public bool CheckReload()
        {
            if (storage["reloadTime"] == null || storage["reloadTimeout"] == null)
            {
                return true;
            }
            else
            {
                return GameController.instance.gameTime - (float) storage["reloadTime"] >
                       (float) storage["reloadTimeout"];
            }
        }
        
        /// <summary>
        /// No chance roll here, so interrupt requests ignore counterattack_percent.
        /// </summary>
        public override bool RequestInterrupt()
        {
            return CheckIntent() && entity.IsHaveTarget() && CheckReload();
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        private bool CheckIntent()
        {
            return intentHandler.HaveIntentForMe(GetConfigStringArray("counterattack_intent"));		
        }

        public override void Stop()
        {
            storage["intent"] = null;
        }

    }
}
