/*
 * A behaviour-tree leaf that runs once from the ready status. It stores the game time and a
 * timeout asked from the delegate at that moment in the parent's storage, then succeeds. A null
 * delegate stores 0.
 */
using System;
using SydaVio.BTrees;
using SydaVio.Core;

namespace SydaVio.AI.Timeout
{
    public class AI_DynamicReload : BTNode
    {
        private readonly Func<float> getReloadTimeout;

        public AI_DynamicReload(GameEntity entity, Func<float> getReloadTimeout) : base(entity)
        {
            this.getReloadTimeout = getReloadTimeout;
        }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                parent.storage["reloadTime"] = GameController.instance.gameTime;
                parent.storage["reloadTimeout"] = getReloadTimeout != null ? getReloadTimeout() : 0f;
                status = BTStatus.NODE_SUCCESS;
            }
        }
    }
}
