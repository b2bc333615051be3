/*
 * A random timeout whose delegate always returns the given timeout.
 */
namespace SydaVio.AI.Timeout
{
    public class AI_Timeout : AI_RandomTimeout
    {
        public AI_Timeout(GameEntity entity, float timeout) : base(entity, () => timeout)
        {
        }
    }
}
