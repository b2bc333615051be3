/*
 * Builds a block reaction for intents listed in the block_intent config. A conditional child rolls
 * the block chance, finds the incoming intent whose source is closest, and stores it under
 * "intent". An AI_Block child then runs with the block effects, wait timeouts and reload from
 * config. RequestInterrupt uses the same gates without the random roll, and Stop clears the stored
 * intent.
 */
using SydaVio.AI.Fight.block;
using SydaVio.BTrees;
using System.Collections.Generic;
using System.Xml;

namespace SydaVio.AI.Fight
{
    public class AI_BlockSequence : BTSequence
    {
        /// <summary>
        /// Fetched once in the constructor and used both to test for intents and to list them.
        /// </summary>
        private IntentHandler intentHandler;

        public AI_BlockSequence(GameEntity entity) : base(entity)
        {
            intentHandler = entity.GetComponent<IntentHandler>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            childNodes = new BTNode[]
            {
                //check
                new BTConditionalNode(entity, (GameEntity a, BTNode b)=>
                {
                    // The checks short-circuit left to right, so the chance is rolled only after
                    // an intent and a target exist. block_percent is scaled by 100, so 0.25 is
                    // passed as 25 and the default 1 becomes 100.
                    if(CheckIntent()  && entity.IsHaveTarget() && Helpers.MathfHelper.Chance(GetConfigFloat("block_percent", 1f) * 100)  && CheckReload())
                    {
                        List<IntentData> intentDatas = intentHandler.GetOnMeIntents(GetConfigStringArray("block_intent")); //все интенты на меня

                        // Linear search for the smallest effective distance. With distances 5, 2,
                        // 2 the index is 1, because only a strictly smaller value replaces the
                        // current pick.
                        float distance = float.MaxValue; //дистанция до врага который пуляет в меня
                        int nearest = -1; //индекс врага
                        for (int i = 0; i < intentDatas.Count; i++)
                        {
                            float tempDistance = entity.GetEffectiveDistance(intentDatas[i].GetSource().gameObject);
                            if (tempDistance < distance)
                            {
                                nearest = i;
                                distance = tempDistance;
                            }
                        }
                        
                        // An empty intent list leaves nearest at -1, so the node fails.
                        if(nearest != -1)
                        {
                            storage["intent"] = intentDatas[nearest];
                            return true;
                        }
                        
                        return false;
                    }
                    return false;
                }),
                new AI_Block(entity, GetConfigStringArray("block_effect"), GetConfigFloat("block_min_waittimeout", 1f), GetConfigFloat("block_max_waittimeout", 1f), GetConfigFloat("block_reload"))
            };

            SetParentToChilds();
        }

        public override bool RequestInterrupt()
        {
            // There is no chance roll here, so an accepted interrupt can still fail later at the
            // conditional's roll.
            return CheckIntent()  && entity.IsHaveTarget() && CheckReload();
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        private bool CheckIntent()
        {
            return intentHandler.HaveIntentForMe(GetConfigStringArray("block_intent"));
        }
        
        public override void Stop()
        {
            storage["intent"] = null;
        }
    }
}
