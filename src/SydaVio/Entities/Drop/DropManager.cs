using System.Collections;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Entities.Drop
{
    // Puts loot into the world: a Droppable entity per item stack (entity type from the item's "dropEntity" in
    // table "items", default "Droppable"), thrown from where it drops with the force vector as its start
    // velocity and falling under gravity until it lies on the terrain.
    public class DropManager : BaseService
    {
        /// <summary>
        /// Motion state for one drop while it is still falling.
        /// </summary>
        private class Flight
        {
            public Droppable drop;
            public Vector3 velocity;
        }

        private readonly List<Flight> flights = new List<Flight>();

        public Droppable DropItem(string item, int count, Hashtable data, Vector3 position, GameEntity source, Vector3 forceVector = default(Vector3), string guid = null)
        {
            // Empty item names and non-positive counts create nothing and return null.
            if (string.IsNullOrEmpty(item) || count <= 0)
            {
                return null;
            }
            IniSectionAccessor config = ConfigDatabase.instance.GetSection("items", item);
            // Items missing from the "items" table still drop as a plain Droppable.
            string type = config != null ? config.GetString("dropEntity", "Droppable") : "Droppable";
            Hashtable loot = new Hashtable { { "item", item }, { "count", count }, { "data", data } };
            Droppable drop = EntityFactory.CreateInWorld(type, position, loot, false, guid) as Droppable;
            // Only entities that really are Droppable get a flight; any other type stays where it
            // was created.
            if (drop != null)
            {
                flights.Add(new Flight { drop = drop, velocity = forceVector });
            }
            return drop;
        }

        // Drops a stack the player can't keep a little way around the player.
        public void DropFromPlayer(Item item)
        {
            if (item == null || item.Count <= 0)
            {
                return;
            }
            GameEntity player = GameController.instance.playerEntity;
            // Random horizontal direction scaled to 1–2 units. For example, d=(1.2, 0.9) has
            // length 1.5, so the stack appears 1.5 units out and 0.2 above the player's height,
            // thrown outward with an upward speed of 1.
            Vector2 d = Random.insideUnitCircle.normalized * Random.Range(1f, 2f);
            Vector3 position = player.transform.position + new Vector3(d.x, player.height + 0.2f, d.y);
            DropItem(item.Name, item.Count, item.data, position, player, new Vector3(d.x, 1f, d.y));
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            // Walks backwards so RemoveAt does not skip the next entry.
            for (int i = flights.Count - 1; i >= 0; i--)
            {
                Flight f = flights[i];
                if (f.drop == null || !f.drop.gameObject.activeInHierarchy)
                {
                    flights.RemoveAt(i);
                    continue;
                }
                // Velocity is updated first, then position. With gravity -9.81 and a 0.02 s frame,
                // vertical speed drops by about 0.2 each frame.
                f.velocity += Physics.gravity * Time.deltaTime;
                Vector3 p = f.drop.transform.position + f.velocity * Time.deltaTime;
                // With no world facade, the ground is taken as height 0.
                float ground = GameController.instance.worldFacade != null ? GameController.instance.worldFacade.GetHeight(p.x, p.z) : 0f;
                if (p.y <= ground)
                {
                    // Landing snaps the drop onto the terrain and ends its flight; this service
                    // never moves it again.
                    p.y = ground;
                    flights.RemoveAt(i);
                }
                f.drop.transform.position = p;
            }
        }
    }
}
