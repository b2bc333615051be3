/*
 * Waits resetParametersTimeout seconds (default 0), then runs AI_GnarkBossResetParameters, so the
 * delay always comes before the reset.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.AI.Timeout;
using SydaVio.Entities.Player;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossResetParametersSequence : BTSequence
    {
        public AI_GnarkBossResetParametersSequence(GameEntity entity) : base(entity)
        {
            childNodes = new BTNode[]
            {
                new AI_Timeout(entity, entity.config.GetFloat("resetParametersTimeout", 0.0f)),
                new AI_GnarkBossResetParameters(entity),
            };

            SetParentToChilds();
        }
    }
}
