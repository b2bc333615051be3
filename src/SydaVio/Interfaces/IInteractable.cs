/*
 * Contract for an interactable object: an availability check plus a string label for the
 * interaction.
 */
namespace SydaVio.Interfaces
{
	public interface IInteractable
	{
        bool IsInteractable();

        string GetInteractLabel();
	}
}
