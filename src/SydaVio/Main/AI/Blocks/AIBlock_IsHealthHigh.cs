/*
 * Leaf that succeeds when the entity's health component reports STATE_HIGH and fails for any other
 * state.
 */
using SydaVio.BTrees;
using SydaVio.Entities.Enemies;
using SydaVio.Components.Character;

namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_IsHealthHigh : BTNode
    {
        public AIBlock_IsHealthHigh(GameEntity entity) : base(entity) { }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                // The entity must be an EnemyEntity; the direct cast throws InvalidCastException
                // otherwise.
                if (((EnemyEntity)entity).healthComponent.GetState() == HealthComponent.HEALTH_STATE.STATE_HIGH)
                {
                    status = BTStatus.NODE_SUCCESS;
                }
                else
                {
                    status = BTStatus.NODE_FAILURE;
                }
            }
        }
    }
}
