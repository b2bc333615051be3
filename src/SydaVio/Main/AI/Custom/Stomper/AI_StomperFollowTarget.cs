/*
 * Adds nothing to AI_BaseMoveNode; it passes on the entity and the run flag, which is true by
 * default.
 */
namespace SydaVio.Main.AI.Custom.Stomper
{
	using SydaVio.BTrees;
	using SydaVio.Core;
	using SydaVio.Main.AI.Moving;

	public class AI_StomperFollowTarget : AI_BaseMoveNode
	{
		public AI_StomperFollowTarget(GameEntity entity, bool isRunEnabled = true) : base(entity, isRunEnabled)
		{
		}
	}
}
