/*
 * A behaviour-tree sequence that runs the talk node while the entity has an intent with the
 * configured tag. It requests interrupts as soon as such an intent exists and cannot be
 * interrupted itself.
 */
using System.Xml;
using UnityEngine;
using SydaVio.BTrees;

namespace SydaVio.AI.Interacting
{
    public class AI_TalkSequence : BTSequence
    {
        private IntentHandler intentHandler;

        public AI_TalkSequence(GameEntity entity) : base(entity, null)
        {
            intentHandler = entity.GetComponent<IntentHandler>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, (ent, bt) => HaveIntent()),           
                new AI_Talk(entity),
            };
            
            SetParentToChilds();
        }

        private bool HaveIntent()
        {
            return intentHandler.HaveIntent(new string[] {GetConfigString("intent_tag")});		
        }

        public override bool CanInterrupt()
        {
            return false;
        }
        
        public override bool RequestInterrupt()
        {
            return HaveIntent();		
        }
    }
}
