/*
 * A behaviour-tree leaf that waits for a time drawn from the delegate on entry. It keeps running
 * while that time counts down by frame time and succeeds once it reaches zero.
 */
using SydaVio.BTrees;
using UnityEngine;

namespace SydaVio.AI.Timeout
{
    public class AI_RandomTimeout : BTNode
    {
        public delegate float GetTimeout();

        private readonly GetTimeout getTimeout;
        private float timeLeft;

        public AI_RandomTimeout(GameEntity entity, GetTimeout getTimeout) : base(entity)
        {
            this.getTimeout = getTimeout;
        }

        public override void Visit()
        {
            switch (status)
            {
                case BTStatus.NODE_READY:
                    timeLeft = getTimeout != null ? getTimeout() : 0f;
                    // A null delegate or a timeout of zero or less succeeds on the same visit. A
                    // timeout of 0.5 runs for about 0.5 s of frames.
                    status = timeLeft > 0f ? BTStatus.NODE_RUNNING : BTStatus.NODE_SUCCESS;
                    break;
                case BTStatus.NODE_RUNNING:
                    timeLeft -= Time.deltaTime;
                    if (timeLeft <= 0f)
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
            }
        }
    }
}
