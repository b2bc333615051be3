/*
 * Contract asking whether the implementer can be targeted, optionally by a given entity that
 * defaults to null.
 */
namespace SydaVio.Main.Interfaces
{
	public interface ITargetable
	{
		bool IsTargetable(GameEntity byEntity = null);
	}

}
