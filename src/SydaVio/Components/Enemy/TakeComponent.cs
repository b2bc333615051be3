/*
 * Lets an entity be picked up. Interacting adds one "takeItem" from config to the inventory and
 * destroys the entity. Interaction is offered only while the entity is enabled and has no target.
 */
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using SydaVio.Components.Nature;

namespace SydaVio.Components.Enemy
{
    public class TakeComponent : BaseComponent, IInteractableComponents
    {
		public void Interact(GameEntity sourceEntity, int interactCount)
		{
			// Exactly one item is added per call, and neither sourceEntity nor interactCount
			// changes that.
			GameController.Service<InventoryService>().AddItem(this.Entity.config.GetString("takeItem", ""), 1, null, "inventory", true, true);
			EntityFactory.Destroy(this.Entity, false);
		}

		public bool NeedInteract()
		{
			return this.Entity.IsEnabled() && !this.Entity.IsHaveTarget();
		}
    }
}
