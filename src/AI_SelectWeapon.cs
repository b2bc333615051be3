/*
 * A behaviour-tree node that has its entity's WeaponManager hold the named weapon, and succeeds
 * when some weapon is current afterwards.
 */
using SydaVio.BTrees;
using SydaVio.Components.Weapons;

public class AI_SelectWeapon : BTNode
{
    private readonly WeaponManager weaponManager;
    private readonly string weaponName;

    public AI_SelectWeapon(GameEntity entity, string weaponName) : base(entity)
    {
        weaponManager = entity.GetComponent<WeaponManager>();
        this.weaponName = weaponName;
    }

    public override void Visit()
    {
        if (status != BTStatus.NODE_READY)
        {
            return;
        }

        if (weaponManager == null)
        {
            status = BTStatus.NODE_FAILURE;
            return;
        }

        var current = weaponManager.GetCurrent();
        // A null or empty name skips the switch, so the node only checks that a weapon is already
        // held.
        if (!string.IsNullOrEmpty(weaponName) && (current == null || current.Name != weaponName))
        {
            weaponManager.SetWeapon(weaponName, null);
        }

        // Success comes from reading the current weapon again, not from the name requested.
        status = weaponManager.GetCurrent() != null ? BTStatus.NODE_SUCCESS : BTStatus.NODE_FAILURE;
    }
}
