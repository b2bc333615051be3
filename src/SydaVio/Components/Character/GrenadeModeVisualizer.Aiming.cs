using SydaVio.Components.ControlSystem;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Libs.Input;
using SydaVio.Services;
using SydaVio.UI.UISystem.Gadgets;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;

namespace SydaVio.Components.Character
{
    // The aiming part: the grenade in a slot of the gadget bar (its items are the inventory's) is aimed with the two
    // radius marks and thrown where the cursor mark is; the throw takes one from the inventory.
    public partial class GrenadeModeVisualizer
    {
        /// <summary>
        /// Name of the item in the aimed slot, kept so the throw takes the same item from the
        /// inventory.
        /// </summary>
        private string itemName;

        public void StartGrenadeVisualizer(int index)
        {
            string name = GameController.Service<UIWindowServices>().GetWindow<UIGadgetWindow>().GetControl<UIGadgetController>().Save()[index];
            // Nothing starts while aiming is already on, for an empty slot, or when the inventory
            // holds none of that item.
            if (isStart || string.IsNullOrEmpty(name) || GameController.Service<InventoryService>().GetItemCount(name) <= 0)
            {
                return;
            }
            weapon = shootWeaponManager.LoadWeaponByName(name);
            if (weapon == null)
            {
                return;
            }
            this.index = index;
            itemName = name;
            radius_damage = weapon.config.GetFloat("radius_damage", 1f);
            PrepareStart();
            // The input layer is pushed only after the weapon loaded, so an early return leaves
            // the input stack untouched.
            InputService.adaptiveControll.PushFrame(layer);
            isStart = true;
        }

        private void Throw()
        {
            // With no target radius mark, the grenade lands straight ahead at the weapon's attack
            // distance.
            Vector3 target = targetRadius != null ? targetRadius.transform.position : Entity.cachedTransform.position + Entity.cachedTransform.forward * weapon.GetAttackDistance(0);
            GetComponent<PlayerController>().GrenadeAttack(target, weapon);
            GameController.Service<InventoryService>().RemoveItems(itemName, 1);
        }
    }
}
