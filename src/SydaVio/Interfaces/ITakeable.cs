/*
 * Single-query contract that reports whether the implementer can be taken.
 */
namespace SydaVio.Interfaces
{
	public interface ITakeable
	{
        bool IsTakeable();
	}


}
