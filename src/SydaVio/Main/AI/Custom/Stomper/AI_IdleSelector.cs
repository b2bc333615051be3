/*
 * Idle selector whose children are tried in this order: return home, the target-zone sequence,
 * then wandering.
 */
using SydaVio.AI.Moving;
using SydaVio.AI.TargetZone;
using SydaVio.AI.Wandering;
using SydaVio.BTrees;

namespace SydaVio.Main.AI.Custom.Stomper
{
    /// <summary>
    /// Выбор типа ИИ в режиме ожидания
    /// </summary>
    public class AI_IdleSelector : BTRequestSelector
    {
        public AI_IdleSelector(GameEntity entity) : base(entity)
        {
            childNodes = new BTNode[]
            {
                new AI_ReturnHome(entity),
                new AI_TargetZoneSequence(entity),
                new AI_Wander(entity)
            };
            
            SetParentToChilds();
        }
    }
}
