/*
 * Single-query contract that reports whether the implementer can be walked on.
 */
namespace SydaVio.Main.Interfaces
{
    public interface IWalkable
    {
        bool IsWalkable();
    }
}
