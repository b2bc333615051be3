/*
 * Request selector that groups the Stomper's attacks in this order: protect spell, bomb attack,
 * three-bomb spell, spawn-around spell and melee. It asks to interrupt when the entity has a
 * target, and its CanInterrupt returns false.
 */
namespace SydaVio.Main.AI.Custom.Stomper
{
	using SydaVio.AI.Moving;
	using SydaVio.BTrees;

	public class AI_StomperAttackSelector : BTRequestSelector
	{
		public AI_StomperAttackSelector(GameEntity entity) : base(entity, null)
		{
			this.childNodes = new BTNode[]
			{
				new AI_StomperCastProtectSpell(entity),
				new AI_BombAttackSequence(entity),
				new AI_Stomper3BombsSpellSequence(entity),
				new AI_StomperSpawnSpellAroundSequence(entity),
				new AI_StomperMeleeAttackSequnce(entity),
			};

			this.SetParentToChilds();
		}

		public override bool RequestInterrupt()
		{
			return this.entity.IsHaveTarget();
		}

		public override bool CanInterrupt()
		{
			return false;
		}
	}
}
