/*
 * Contract for an effect that is started on a parent entity and stopped later.
 */
using UnityEngine;

namespace SydaVio.Main.Interfaces
{
    public interface IFxable
    {
        void StartFX(GameEntity parrent);
        void Stop();
    }
}
