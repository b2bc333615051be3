/*
 * A construction entity that always gets a transparency component at Awake. On load it restores
 * position, rotation and GUID from storage and then passes the storage on to its components.
 */
using System.Linq;
using UnityEngine;
using SydaVio.Entities.Constructions;
using SydaVio.Components.FX;
using SydaVio.Components;

namespace SydaVio.Entities
{
    public class SimpleTransparentEntity : SimpleConstructionEntity
    {
        public override void Awake()
        {
            base.Awake();
            base.gameObject.AddComponent<TransparentComponent>();
        }

        public override void Load(Zentevel.WorldStream.Grid.SpaceStorage storage)
        {
            base.Load(storage);
            transform.position = storage.GetPosition();
            transform.rotation = Quaternion.Euler(storage.GetRotation());
            // Keeps the current GUID when storage has no GUID entry.
            GUID = storage.GetString("GUID", GUID);
            // An inactive object has OnLoad called directly on each BaseComponent. An active one
            // receives it through SendMessage, which does not fail when no component defines it.
            if (!gameObject.activeSelf)
            {
                gameObject.GetComponents<BaseComponent>().ToList().ForEach(x => x.OnLoad(storage));
            } else
            {
                gameObject.SendMessage("OnLoad", storage, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
