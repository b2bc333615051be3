/*
 * A behaviour-tree sequence that walks the entity back toward a tagged world place. Its first
 * child passes only while the entity is farther from that place than the set distance, and its
 * second child moves it there. The tag and the distance come from the entity's config keys
 * `target_zone` and `target_zone_distance` and are copied into the node config.
 */
using System.Collections;
using SydaVio.AI.Moving;
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Services;

namespace SydaVio.AI.TargetZone
{
    public class AI_TargetZoneSequence : BTSequence
    {
        public AI_TargetZoneSequence(GameEntity entity) : base(entity)
        {
            nodeConfig.SetHashtable(new Hashtable
            {
                { "tag", entity.config.GetString("target_zone", "") },
                { "distance", entity.config.GetString("target_zone_distance", "10") }
            });

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, (gameEntity, node) => IsOutOfZone()),
                new AI_MoveToTagPlace(entity)
            };

            SetParentToChilds();
        }

        public override bool RequestInterrupt()
        {
            // Interrupts only when the entity is out of its zone; otherwise it calls Sleep(1f) and
            // declines.
            if (IsOutOfZone())
            {
                return true;
            }

            Sleep(1f);
            return false;
        }

        private bool IsOutOfZone()
        {
            string tag = GetConfigString("tag", "");
            var places = GameController.Service<WorldPlaceManager>();
            // A missing tag, a missing place service or an unknown place all count as inside the
            // zone. For example, with distance 10 an entity 12 away is out of the zone.
            if (string.IsNullOrEmpty(tag) || places == null || !places.isPlaceExists(tag))
            {
                return false;
            }

            return entity.GetEffectiveDistanceToVec(places.GetWorldPlaceVector3(tag)) > GetConfigFloat("distance", 10f);
        }
    }
}
