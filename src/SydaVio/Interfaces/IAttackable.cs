/*
 * Contract asking whether the implementer can be attacked, optionally by a given entity that
 * defaults to null.
 */
namespace SydaVio.Interfaces
{
	public interface IAttackable
	{
        bool IsAttackable(GameEntity byEntity = null);
	}


}
