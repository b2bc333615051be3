using Apex.Common;
using Apex.WorldGeometry;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Main.AI.GroupAi
{
    // A place around a group's centre that GroupAi hands to one enemy at a time.
    public class MovePoint : MonoBehaviour
    {
        private GameEntity enemy;

        public GameEntity GetEnemy()
        {
            return enemy;
        }

        /// <summary>
        /// Passing null frees the point for the next request.
        /// </summary>
        public void SetEnemy(GameEntity entity)
        {
            enemy = entity;
        }

        // The path grid cell under it is walkable (where no grid is, everything is).
        public bool IsWalkableCell()
        {
            IGrid grid = GridManager.instance.GetGrid(transform.position);
            Cell cell = grid != null ? grid.GetCell(transform.position) : null;
            return cell == null || cell.isWalkable(AttributeMask.All);
        }

        // Walkable, and no solid thing that is not an entity or the ground stands on it.
        public bool IsWalkable()
        {
            if (!IsWalkableCell())
            {
                return false;
            }
            // Checks a sphere of radius 0.5 centred one unit above the point. Triggers, terrain
            // and colliders on any GameEntity do not block it.
            foreach (Collider c in Physics.OverlapSphere(transform.position + Vector3.up, 0.5f))
            {
                if (!c.isTrigger && !(c is TerrainCollider) && c.gameObject.GetGameEntity() == null)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
