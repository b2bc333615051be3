/*
 * A behaviour-tree sequence that makes the entity bounce away when intents of the configured kinds
 * target it. Its children are built in SetXML once config is available: a condition that picks the
 * nearest such intent, the bouncing action with configured effects, a random timeout and a reload.
 * The chosen intent goes into the shared storage and is cleared on Stop. The same intent, target
 * and reload checks let this sequence ask to interrupt the running behaviour, while it refuses to
 * be interrupted itself.
 */
using System.Collections.Generic;
using System.Xml;
using SydaVio.AI.Fight.block;
using SydaVio.AI.Fight.bouncing;
using SydaVio.AI.Moving;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Helpers;
using SydaVio.Main.AI.Interacting;
using UnityEngine;

namespace SydaVio.AI.Fight
{
    public class AI_BouncingSequence : BTSequence
    {
        private IntentHandler intentHandler;
        
        /// <summary>
        /// No children are passed here; SetXML replaces childNodes.
        /// </summary>
        public AI_BouncingSequence(GameEntity entity) : base(entity, null)
        {
            intentHandler = entity.GetComponent<IntentHandler>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity,((a, b) =>
                {
                    // bouncing_percent is a fraction scaled by 100 before the chance roll, so the
                    // default 1 becomes 100 and 0.25 becomes 25.
                    if (CheckIntent() && entity.IsHaveTarget() && MathfHelper.Chance(GetConfigFloat("bouncing_percent", 1f) * 100) && CheckReload())
                    {
                        List<IntentData> intents = intentHandler.GetOnMeIntents(GetConfigStringArray("bouncing_intent"));

                        // Picks the intent whose source is closest by effective distance; if the
                        // list is empty, index stays -1 and the condition fails.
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
                        
                        // An intent's "epicenter" data, when present, is used as the position in
                        // place of the source's position.
                        var pos = intents[index].GetData("epicenter") == null
                            ? intents[index].GetSource().cachedTransform.position
                            : (Vector3) intents[index].GetData("epicenter");
                        
                        var dir = -(pos - entity.cachedTransform.position);
                        dir.y = 0;
                        dir.Normalize();
                        
                        return true;
                    }

                    return false;
                })),
                new AI_Bouncing(entity, GetConfigStringArray("bouncing_effect")),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout),
                new AI_DynamicReload(entity, () => GetConfigFloat("bouncing_reload"))
            };
            
            SetParentToChilds();
        }

        /// <summary>
        /// Unlike the condition node, this has no chance roll, so the request does not depend on
        /// bouncing_percent.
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
            return intentHandler.HaveIntentForMe(GetConfigStringArray("bouncing_intent"));
        }
        
        public override void Stop()
        {
            storage["intent"] = null;
        }

        /// <summary>
        /// maxTimeout defaults to 1; the wait is drawn between minTimeout and maxTimeout.
        /// </summary>
        private float GetRandomAttackTimeout()
        {
            return Random.Range(GetConfigFloat("minTimeout"), GetConfigFloat("maxTimeout", 1f));
        }
    }
}
