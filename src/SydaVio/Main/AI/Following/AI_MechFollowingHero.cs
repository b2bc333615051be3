/*
 * Following sequence for an entity that has a PlayerController. It starts only while the
 * controller's aiFollowMode flag is set and the player's character is farther away than
 * "following_distance". The trigger reads GetConfigFloat with default 20, while the stop distance
 * is half of entity.config's value with default 10. With no config, the entity starts following
 * beyond 20 units and stops at 5.
 */
using SydaVio;
using SydaVio.AI.Targeting;
using SydaVio.BTrees;
using SydaVio.Components.ControlSystem;
using SydaVio.Core;
using SydaVio.Main.AI.Moving;
using UnityEngine;

namespace SydaVio.Main.AI.Following
{
    public class AI_MechFollowingHero : BTSequence
    {
        private PlayerController controller;
        public AI_MechFollowingHero(GameEntity entity) : base(entity)
        { 
            // This is fetched once, and RequestInterrupt uses it on every check.
            controller = entity.GetComponent<PlayerController>();
            
            childNodes = new BTNode[]{
                new BTConditionalNode(entity, Check),
                new AI_GetHeroTarget(entity),
                new AI_FollowingHeroSpeed(entity, entity.config.GetFloat("following_distance", 10f)/2.0f),
            };
            SetParentToChilds();
        }
        
        private bool Check(BaseEntity entity, BTNode node)
        {
            return RequestInterrupt();
        }
        
        public override bool RequestInterrupt ()
        {
            return controller.aiFollowMode 
                && Vector3.Distance(GameController.instance.playerEntity.GetCurrentCharacter().transform.position, entity.transform.position) > GetConfigFloat("following_distance", 20f);
        }

    }

}
