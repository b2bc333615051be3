/*
 * A behaviour-tree leaf, acting only from the ready status, that puts the player's current
 * character in the parent's storage under "target" and succeeds. It fails when there is no player
 * entity or no current character.
 */
using SydaVio.BTrees;
using SydaVio.Core;

namespace SydaVio.AI.Targeting
{
    public class AI_GetHeroTarget : BTNode
    {
        public AI_GetHeroTarget(GameEntity entity) : base(entity)
        {
        }

        public override void Visit()
        {
            if (status != BTStatus.NODE_READY)
            {
                return;
            }

            var player = GameController.instance.playerEntity;
            GameEntity hero = player != null ? player.GetCurrentCharacter() : null;
            if (hero == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            parent.storage["target"] = hero;
            status = BTStatus.NODE_SUCCESS;
        }
    }
}
