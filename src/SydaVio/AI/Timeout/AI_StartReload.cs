/*
 * A dynamic reload that adds no behaviour of its own.
 */
using System;

namespace SydaVio.AI.Timeout
{
    public class AI_StartReload : AI_DynamicReload
    {
        public AI_StartReload(GameEntity entity, Func<float> getReloadTimeout) : base(entity, getReloadTimeout)
        {
        }
    }
}
