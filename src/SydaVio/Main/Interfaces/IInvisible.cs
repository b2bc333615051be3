/*
 * Single-query contract that reports whether the implementer is invisible.
 */
namespace SydaVio.Main.Interfaces
{
    public interface IInvisible
    {
        bool IsInvisible();
    }
}
