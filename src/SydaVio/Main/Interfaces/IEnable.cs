/*
 * Single-query contract that reports whether the implementer is enabled.
 */
namespace SydaVio.Main.Interfaces
{
    public interface IEnable
    {
        bool IsEnabled();
    }
}
