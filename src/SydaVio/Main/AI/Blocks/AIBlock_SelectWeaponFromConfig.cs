/*
 * Leaf that reads a key name from its node config, looks that key up in the entity's own config
 * and passes the string to WeaponManager.SetWeapon, succeeding at once; a missing key passes "".
 */
using System.Text;
using SydaVio.Components.Weapons;
using SydaVio.BTrees;

namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_SelectWeaponFromConfig : BTNode
    {
        public AIBlock_SelectWeaponFromConfig(GameEntity entity) : base(entity) { }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                var confpathName = GetConfigString("configName");

                var weapons = entity.GetComponent<WeaponManager>();
                weapons.SetWeapon(entity.config.GetString(confpathName, ""));

                status = BTStatus.NODE_SUCCESS;
            }
        }
    }
}
