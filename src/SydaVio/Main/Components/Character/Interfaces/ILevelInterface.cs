/*
 * Contract that exposes an integer level for the implementer.
 */
namespace SydaVio.Main.Components.Character.Interfaces
{
    public interface ILevelInterface
    {
        int GetLevel();
    }
}
