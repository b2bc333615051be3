/*
 * Contract for something a trap entity tries to catch, with TryTrap reporting the result as a
 * bool.
 */
namespace SydaVio.Main.Interfaces
{
    public interface ITrappable
    {
        bool TryTrap(SydaVio.Entities.Constructions.TrapEntity trapEntity);
    }
}
