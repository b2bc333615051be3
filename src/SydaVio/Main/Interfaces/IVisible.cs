/*
 * Single-query contract that reports whether the implementer is visible.
 */
namespace SydaVio.Main.Interfaces
{
    public interface IVisible
    {
        bool IsVisible();
    }
}
