/*
 * A behaviour-tree leaf that starts a fixed reload. When CheckReload allows it, the leaf writes
 * the current game time and its timeout into its own storage, its parent's and its grandparent's,
 * then succeeds. Otherwise it fails.
 */
using SydaVio.BTrees;
using SydaVio.Core;

namespace SydaVio.AI.Timeout
{
    public class AI_Reload : BTNode
    {
        private readonly float reloadTimeout;

        public AI_Reload(GameEntity entity, float reloadTimeout) : base(entity)
        {
            this.reloadTimeout = reloadTimeout;
        }

        public override void Visit()
        {
            if (status != BTStatus.NODE_READY)
            {
                return;
            }

            if (!CheckReload())
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            SetReload(storage);
            // A missing parent or grandparent is skipped; the storages that exist all get the same
            // two values.
            if (parent != null)
            {
                SetReload(parent.storage);
                if (parent.parent != null)
                {
                    SetReload(parent.parent.storage);
                }
            }
            status = BTStatus.NODE_SUCCESS;
        }

        private void SetReload(System.Collections.Hashtable target)
        {
            target["reloadTime"] = GameController.instance.gameTime;
            target["reloadTimeout"] = reloadTimeout;
        }
    }
}
