/*
 * Spawns the entities listed as child elements of its XML node at free ground points near the
 * screen middle, pushed away from the player. Do reads each child's prefab name, count and
 * enemyAngry flag and takes raycast points from RaycastHelper. GetFreePosition then turns one of
 * those points into a spawn point.
 */
using System.Xml;
using System.Xml.Serialization;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Helpers;
using UnityEngine;
using System.Collections;

namespace SydaVio.Services.Encounters.Actions {

    public class SpawnAround : ActionNode {

        [XmlElement]
        public XmlNode node;

        public SpawnAround() { }

        public SpawnAround(XmlNode node = null) : base(node) {
            this.node = node;
        }

        public Vector3 GetFreePosition(Vector3[] positions) {
            Vector3 pos = positions[Random.Range(0, positions.Length)];
            //get position to player
            Vector3 playerPosition = GameController.instance.playerEntity.transform.position;
            Vector3 playerToPos = (playerPosition - pos).normalized;
            // Moves the point 10 units further from the player along the player-to-point line,
            // then lets worldTree pick a free place near it.
            pos = pos - playerToPos * 10;

            pos = GameController.instance.worldTree.GetFreePlace(pos, 3, 5, 10);
            return pos;
        }

        public override void Do(params object[] param) {
            foreach (XmlNode item in node.ChildNodes) {
                var prefabName = item.Attributes["name"].Value;
                var spawnCount = item.Attributes["count"] != null ? int.Parse(item.Attributes["count"].Value) : 1;
                var enemyAngry = item.Attributes["enemyAngry"] != null && bool.Parse(item.Attributes["enemyAngry"].Value);

                Vector3 center, left, right, random;
                RaycastHelper.RaycastScreenMiddles(out center, out left, out right, out random);

                Vector3[] positions = new Vector3[] { center, left, right };

                // Allows up to twice the requested count of attempts and counts a spawn only where
                // worldTree finds nothing within 1. For a count of 3 that is at most 6 tries,
                // which can end with fewer than 3 entities.
                for (int i = 0, j = 0; i < spawnCount && j < spawnCount * 2; j++) {
                    Vector3 pos = GetFreePosition(positions);

                    if (GameController.instance.worldTree.Query(pos, 1).Count == 0) {
                        Hashtable dt = new Hashtable();
                        // Angry spawns are flagged not respawnable, and any enemy among them
                        // targets the player's current character with its invisible timeout set to
                        // its maximum.
                        if (enemyAngry) {
                            dt.Add("isRespawnable", false);
                        }

                        var entity = EntityFactory.CreateInWorld(prefabName, pos, dt, true);
                        if (enemyAngry && entity is EnemyEntity)
                        {
                            (entity as EnemyEntity).AddTarget(GameController.instance.playerEntity.GetCurrentCharacter());
                            entity.SetInvisibleTimeout(entity.invisibleTimeoutMax);
                        }
                        i++;
                    }
                }
            }
        }
    }
}
