/*
 * A switchable portal power source. It adds a PortalPowerComponent and shows a red or blue child
 * for its state. Each time the state flips it raises PortalPowerChanged, which makes portals
 * refresh their visuals.
 */
using SydaVio.Components.GDS;
using SydaVio.Components.Nature;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Components;
using UnityEngine;

namespace SydaVio.Entities.Constructions {
    internal class PortalPowerSmartEntity : GameEntity
    {
        public bool active = false;

        private Transform red;
        private Transform blue;

        public override void Awake()
        {
            base.Awake();

            gameObject.AddComponent<PortalPowerComponent>();
            gameObject.AddComponent<GDSControlScript>();

            red = transform.FindChild("red");
            blue = transform.FindChild("blue");
        }

        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);

            if (storage._storage.ContainsKey("PortalPowerSmartActive")) {
                // Load stores the negated value because ChangeState flips it back, which also
                // updates the children and fires the event. For example, a saved true becomes
                // false here, then ChangeState makes it true again.
                active = !storage.GetBool("PortalPowerSmartActive", false);
            } else {
                active = !(config.GetString("active", "false") == "true");
            }

            ChangeState();
        }

        internal void ChangeState()
        {
            active = !active;
            red.gameObject.SetActive(!active);
            blue.gameObject.SetActive(active);
            GlobalEvents.Execute("PortalPowerChanged");
        }

        public override void Save(SpaceStorage storage)
        {
            base.Save(storage);
            storage.SetBool("PortalPowerSmartActive", active);
        }
    }
}
