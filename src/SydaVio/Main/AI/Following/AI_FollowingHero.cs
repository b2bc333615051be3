/*
 * Builds a behaviour-tree sequence that makes the entity go back toward the player's current
 * character when it is farther away than "following_distance" (default 20). The guard node calls
 * RequestInterrupt, so starting the sequence and letting it take over use the same distance test.
 * The follow node then stops at half that distance, so a value of 20 makes the entity stop 10
 * units away.
 */
using System.Xml;
using SydaVio;
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Main.AI.Moving;
using UnityEngine;
using SydaVio.AI.Moving;
using SydaVio.AI.Targeting;

namespace SydaVio.Main.AI.Following
{
    public class AI_FollowingHero : BTSequence
    {
        public AI_FollowingHero(GameEntity entity) : base(entity)
        { 
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);
            // The children are created here, after base.SetXML, so each GetConfigFloat call runs
            // once the XML has been applied.
            childNodes = new BTNode[]{
                new BTConditionalNode(entity, Check),
                new AI_GetHeroTarget(entity),
                new AI_Following(entity, GetConfigFloat("following_distance", 20f)/2.0f, true),
            };
            SetParentToChilds();
        }

        private bool Check(BaseEntity entity, BTNode node)
        {
            return RequestInterrupt();
        }
        
        public override bool RequestInterrupt ()
        {
            return Vector3.Distance(GameController.instance.playerEntity.GetCurrentCharacter().transform.position, entity.transform.position) > GetConfigFloat("following_distance", 20f);
        }
    }
}
