/*
 * Single-query contract that reports whether the implementer counts as terrible.
 */
namespace SydaVio.Interfaces
{
	public interface ITerrible
	{
        bool IsTerrible();
	}
}
