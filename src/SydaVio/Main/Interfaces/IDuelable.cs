/*
 * Duel participant contract: start against an entity, get ready with a TimerResult, end the duel,
 * and stop the action.
 */
namespace SydaVio.Main.Interfaces
{
    public interface IDuelable
    {
        void EndDuel();
        void StartDuel(GameEntity entity);
        void ReadyToDuel(TimerResult result);
        void StopAction();
    }
}
