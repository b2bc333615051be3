/*
 * Contract that reports whether the implementer can be played and whether it is playing now.
 */
namespace SydaVio.Main.Interfaces
{
    public interface IPlayable
    {
        bool IsPlayNow();
        bool IsPlayable();
    }
}
