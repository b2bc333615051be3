using SydaVio.Components.ControlSystem;
using SydaVio.Entities.Player;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Libs.Input;
using UnityEngine;

namespace SydaVio.Components.Character
{
    // The aiming part: a grenade from a gadget slot is aimed with the two radius marks and thrown where the cursor mark is.
    public partial class GrenadeModeVisualizer
    {
        public void StartGrenadeVisualizer(int index)
        {
            CharacterEntity character = Entity as CharacterEntity;
            Item item = character != null && character._gadgets != null ? character._gadgets.GetItem(index) : null;
            if (isStart || item == null || item.Count <= 0)
            {
                return;
            }
            weapon = shootWeaponManager.LoadWeaponByName(item.Name);
            if (weapon == null)
            {
                return;
            }
            this.index = index;
            radius_damage = weapon.config.GetFloat("radius_damage", 1f);
            PrepareStart();
            InputService.adaptiveControll.PushFrame(layer);
            isStart = true;
        }

        private void Throw()
        {
            Vector3 target = targetRadius != null ? targetRadius.transform.position : Entity.cachedTransform.position + Entity.cachedTransform.forward * weapon.GetAttackDistance(0);
            GetComponent<PlayerController>().GrenadeAttack(target, weapon);
            CharacterEntity character = Entity as CharacterEntity;
            if (character != null)
            {
                character._gadgets.RemoveFromSlot(index, 1);
            }
        }
    }
}
