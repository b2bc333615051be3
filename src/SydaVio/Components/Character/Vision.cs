/*
 * Queries the world tree around the entity and keeps enabled entities of the wanted types other
 * than itself, sorted nearest first. The tag variant first turns a relationship tag into its
 * types.
 */
using System.Collections.Generic;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Helpers;

namespace SydaVio.Components.Character
{
    // The enabled entities of given types within the view radius (config "visionRadius"), nearest first.
    public class Vision : BaseComponent
    {
        public GameEntity[] GetVisibleEntitiesByTypes(IEnumerable<string> types, float radius = 0f)
        {
            List<GameEntity> result = new List<GameEntity>();
            // With no game controller, no world tree or no owning entity, the result is an empty
            // array, never null.
            if (GameController.instance == null || GameController.instance.worldTree == null || Entity == null) return result.ToArray();

            // A zero or negative radius means the entity's own vision radius, 20 unless
            // configured.
            if (radius <= 0f)
            {
                radius = Entity.config.GetFloat("visionRadius", 20f);
            }

            foreach (GameEntity entity in GameController.instance.worldTree.Query(Entity.cachedTransform.position, radius))
            {
                if (entity != null && entity != Entity && InteractionHelper.IsEnable(entity) && entity.CheckTypes(types))
                {
                    result.Add(entity);
                }
            }
            Vector3 position = Entity.cachedTransform.position;
            result.Sort((a, b) => a.GetSimpleDistanceToVec(position).CompareTo(b.GetSimpleDistanceToVec(position)));
            return result.ToArray();
        }

        public GameEntity[] GetVisibleEntitiesByRSTag(string tag, float radius)
        {
            RelationshipComponent relationship = GetComponent<RelationshipComponent>();
            // An entity without a RelationshipComponent sees nothing by tag.
            if (relationship == null) return new GameEntity[0];

            return GetVisibleEntitiesByTypes(relationship.GetTagTypes(tag), radius);
        }
    }
}
