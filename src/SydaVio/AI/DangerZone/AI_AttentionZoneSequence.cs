/*
 * Sequence that activates when the player is within the home attention distance or within any
 * defended place's attention radius. In that case it stores the player's current character as
 * "target" for the follower child. The tag and distance arrays and the children are created in
 * SetXML, so SetXML must run before the node is visited. The interrupt check repeats the zone test
 * without writing the target.
 */
using System.Xml;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.AI.DangerZone
{
    public class AI_AttentionZoneSequence : BTSequence
    {
        string[] tags;
        float[] attentionZoneDistance;
        private CharacterLocator characterLocator;

        public AI_AttentionZoneSequence(GameEntity entity)
            : base(entity, null)
        {
            characterLocator = entity.GetComponent<CharacterLocator>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            // The tags and distances are matched by index. The distance array must be at least as
            // long as the tag array for the loops below.
            tags = entity.config.GetStringArray("defend_place");
            attentionZoneDistance = entity.config.GetFloatArray("defend_place_attention_zone_distance");

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, CheckAroundPlace),
                new AI_AttensionFollowing(entity, tags, attentionZoneDistance)
            };

            SetParentToChilds();
        }

        /// <summary>
        /// Used as the sequence's first child. Returning true lets the follower run. The target
        /// write here is what the follower reads through `parent.storage`.
        /// </summary>
        private bool CheckAroundPlace(GameEntity entity, BTNode node)
        {
            var homePos = characterLocator.GetLocation("home");
            var dist = GameController.instance.playerEntity.GetEffectiveDistanceToVec(homePos);
            // `<=` means a player exactly on the radius counts as inside. With the default of 20,
            // a distance of 20 passes.
            if (dist <= entity.config.GetFloat("home_place_attention_distance", 20f))
            {
                storage["target"] = GameController.instance.playerEntity.GetCurrentCharacter();
                return true;
            }

            for (int i = 0; i < tags.Length; i++)
            {
                if (GameController.Service<WorldPlaceManager>().GetDistanceToPlayer(tags[i]) <= attentionZoneDistance[i])
                {
                    storage["target"] = GameController.instance.playerEntity.GetCurrentCharacter();
                    return true;
                }
            }
            // When no zone matches, the node sleeps 0.3 s before the condition is checked again.
            Sleep(0.3f);
            return false;
        }

        /// <summary>
        /// Same zone test as CheckAroundPlace but with no write to storage. A miss also calls
        /// Sleep(0.3f).
        /// </summary>
        public override bool RequestInterrupt()
        {
            var homePos = characterLocator.GetLocation("home");
            var dist = GameController.instance.playerEntity.GetEffectiveDistanceToVec(homePos);
            if (dist <= entity.config.GetFloat("home_place_attention_distance", 20f))
            {
                return true;
            }

            for (int i = 0; i < tags.Length; i++)
            {
                if (GameController.Service<WorldPlaceManager>().GetDistanceToPlayer(tags[i]) <= attentionZoneDistance[i])
                {
                    return true;
                }
            }
            Sleep(0.3f);
            return false;
        }
    }
}
