/*
 * Single-query contract that reports whether the implementer can be talked to.
 */
namespace SydaVio.Interfaces
{
	public interface ITalkable
	{
        bool IsTalkable();
	}


}
