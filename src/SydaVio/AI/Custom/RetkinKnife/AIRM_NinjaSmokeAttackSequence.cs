/*
 * Runs the Retkin knife smoke attack and allows only one entity to run it at a time. Two statics
 * are shared by every instance: IsStartedNode marks that some entity has claimed the attack, and
 * guid records which one. The condition child stores the priority enemy as "target". It then
 * claims the attack when an intent is present, a target exists, the reload has expired and no
 * other entity holds the claim. Stop releases the claim only when this entity's GUID matches the
 * stored one.
 */
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem.Components;
using System.Xml;
using UnityEngine;

namespace SydaVio.AI.Custom.RetkinKnife
{
    public class AIRM_NinjaSmokeAttackSequence : BTSequence
    {
        /// <summary>
        /// Static, so this flag is shared across all entities and is not cleared between instances.
        /// </summary>
        public static bool IsStartedNode = false;
        public static string guid = "";

        private IntentHandler intentHandler;
        private string NINJA_SMOKE_ATTACK = "NINJA_SMOKE_ATTACK";

        public AIRM_NinjaSmokeAttackSequence(GameEntity entity) : base(entity, null)
        {
            intentHandler = entity.GetComponent<IntentHandler>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            childNodes = new BTNode[] {
				new BTConditionalNode(entity, (GameEntity a, BTNode b) => {

                    if (entity.IsHaveTarget())
                    {
                        storage["target"] = entity.GetPriorityEnemy();
                    }

                    // IsStartedNode is checked last. The claim is taken only when every other
                    // condition already holds.
                    bool need = CheckIntent() && entity.IsHaveTarget() && CheckReload() && !IsStartedNode;

                    if (need)
                    {
                        IsStartedNode = true;
                        guid = this.entity.GUID;
                        return true;
                    }
                    return false;
                }),
                new AIRM_NinjaSmokeAttack(entity, GetConfigStringArray("effects"), GetConfigFloat("reload", 0f)),
            };
            SetParentToChilds();
        }

        public override bool RequestInterrupt()
        {
            // This does not look at IsStartedNode, so it can request while another entity holds
            // the claim. The condition child then fails.
            return CheckIntent() && entity.IsHaveTarget() && CheckReload();
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        private bool CheckIntent()
        {
            return intentHandler.HaveIntentForMe(GetConfigStringArray("intent"));
        }

        public override void Stop()
        {
            storage["intent"] = null;

            // Without this GUID check, a second entity that was stopped would release a claim held
            // by another entity.
            if (this.entity.GUID == guid)
            {
                guid = null;
                IsStartedNode = false;
            }
        }
    }
}
