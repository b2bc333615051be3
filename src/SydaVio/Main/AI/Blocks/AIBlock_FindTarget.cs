/*
 * Leaf that searches a radius around the entity for entities of a configured type and stores the
 * first one other than itself in the parent's storage under the configured variable name.
 */
using SydaVio.Core;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Helpers;


namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_FindTarget : BTNode
    {
        public AIBlock_FindTarget(GameEntity entity) : base(entity) {}

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                var searchRadius = GetConfigFloat("searchRadius", 10);
                var searchType = GetConfigString("target");
                var varName = GetConfigString("var");

                var foundEntities = RaycastHelper.GetEntitiesInRadiusByTypes(entity.cachedTransform.position,
                    new string[] {searchType}, searchRadius);

                var selected = -1;

                // Skips the searcher, which can appear in its own results, and stops at the first
                // other entry.
                for (int i = 0; i < foundEntities.Length && selected < 0; i++)
                {
                    if (foundEntities[i] != entity)
                        selected = i;
                }

                if (selected >= 0)
                {
                    parent.storage[varName] = foundEntities[selected];
                    status = BTStatus.NODE_SUCCESS;
                }
                else
                {
                    // Fails when nothing else is found, leaving any earlier stored target in
                    // storage untouched.
                    status = BTStatus.NODE_FAILURE;
                }
            }
        }
    }
}
