/*
 * Declares an interaction call with source entity and count, plus readiness check.
 */
namespace SydaVio.Components.Nature
{
    public interface IInteractableComponents
    {
        void Interact(GameEntity sourceEntity, int interactCount);
        bool NeedInteract();
    }
}
