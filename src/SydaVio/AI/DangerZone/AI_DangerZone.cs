/*
 * Behaviour node that makes the entity aggressive toward the player inside its aggro zones. The
 * first visit checks the home aggro distance and each defended place's aggro radius. While
 * running, each visit adds the player's current character as a target as long as it is attackable
 * and not invisible. The node never reports success: it stays running or fails. Tags and radii
 * come from config in SetXML, which must run before Visit or RequestInterrupt.
 */
using System.Xml;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.AI.DangerZone
{
    public class AI_DangerZone : BTNode
    {
        string[] tags;
        /// <summary>
        /// Aggro radii paired by index with the tags, read from a different key than the attention
        /// radii.
        /// </summary>
        float[] agroZoneDistance;
        private CharacterLocator characterLocator;

        public AI_DangerZone(GameEntity entity)
            : base(entity, null)
        {
            characterLocator = entity.GetComponent<CharacterLocator>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            tags = entity.config.GetStringArray("defend_place");
            agroZoneDistance = entity.config.GetFloatArray("defend_place_agro_zone_distance");
        }

        public override void Visit()
        {
            switch (status)
            {
                case BTStatus.NODE_READY:
                    var homePos = characterLocator.GetLocation("home");
                    var dist = GameController.instance.playerEntity.GetEffectiveDistanceToVec(homePos);
                    // Inside the home aggro distance (default 20, inclusive) the node starts
                    // running and skips the place checks.
                    if (dist <= entity.config.GetFloat("home_place_agro_distance", 20f))
                    {
                        status = BTStatus.NODE_RUNNING;
                        break;
                    }

                    for (int i = 0; i < tags.Length; i++)
                    {
                        if (GameController.Service<WorldPlaceManager>().GetDistanceToPlayer(tags[i]) <= agroZoneDistance[i])
                        {
                            status = BTStatus.NODE_RUNNING;
                            // `return` here and `break` above both end the visit with status
                            // RUNNING.
                            return;
                        }
                    }
                   
                    // Reached only when the player is outside home and every tagged aggro zone.
                    status = BTStatus.NODE_FAILURE;
                    break;
                case BTStatus.NODE_RUNNING:
                    if (InteractionHelper.IsAttackable(GameController.instance.playerEntity.GetCurrentCharacter(), entity) && !InteractionHelper.IsInvisible(GameController.instance.playerEntity.GetCurrentCharacter()))
                    {
                        // The target is added again on every running visit, not just once.
                        entity.AddTarget(GameController.instance.playerEntity.GetCurrentCharacter());
                    }
                    else
                    {
                        // Losing attackability or becoming invisible ends aggression with failure,
                        // even if the player is still inside a zone.
                        status = BTStatus.NODE_FAILURE;
                    }
                    break;
            }
        }

        public override bool RequestInterrupt()
        {
            var homePos = characterLocator.GetLocation("home");
            var dist = GameController.instance.playerEntity.GetEffectiveDistanceToVec(homePos);
            if (dist <= entity.config.GetFloat("home_place_agro_distance", 20f))
            {
                return true;
            }

            for (int i = 0; i < tags.Length; i++)
            {
                if (GameController.Service<WorldPlaceManager>().GetDistanceToPlayer(tags[i]) <= agroZoneDistance[i])
                {
                    return true;
                }
            }
            // The out-of-zone path sleeps 0.1 s, shorter than the 0.3 s used by the attention
            // sequence.
            Sleep(0.1f);
            return false;
        }
    }
}
