/*
 * Marks navigation grid cells under a capsule collider's circular footprint as permanently blocked
 * once the entity loads, and draws the same sample points as editor gizmos. Both methods walk a
 * square around the collider center in local XZ space and keep only points inside the radius. They
 * then transform those points to world space and snap their height to the terrain.
 */
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;
using Apex.WorldGeometry;

namespace SydaVio.Entities.Colliders
{
    public class CapsuleColliderEntity : GameEntity
    {
        private void LockGrid()
        {
            CapsuleCollider om = this.GetComponent<CapsuleCollider>();
            IGrid grid = GridManager.instance.GetGrid(cachedTransform.position);

            // Without the collider or a grid at this position, nothing is blocked.
            if (om != null && grid != null) {
                float startx = (om.center.x - om.radius);
                float endx = (om.center.x + om.radius);
                float startz = (om.center.z - om.radius);
                float endz = (om.center.z + om.radius);

                float ti = startx;
                float tj = startz;
                Vector2 origin = new Vector2(om.center.x, om.center.z);
                while (endx >= ti) {
                    tj = startz;
                    while (endz >= tj) {
                        Vector2 point = new Vector2(ti, tj);

                        // Corners of the square that lie outside the radius are skipped, so the
                        // blocked area is round.
                        if (Vector2.Distance(point, origin) <= om.radius) {
                            Vector3 position = cachedTransform.TransformPoint(new Vector3(ti, 0f, tj));
                            position.y = GameController.instance.worldFacade.GetHeight(position.x, position.z);
                        
                            Cell c = grid.GetCell(position);
                            if (c != null) {
                                c.isPermanentlyBlocked = true;
                            }
                        
                        }

                        // The step is 1 / localScale.magnitude. At unit scale the magnitude is
                        // about 1.732, so the step is about 0.577. With radius 1 at center 0, x is
                        // sampled at -1, -0.423, 0.155 and 0.732, giving 16 points, and only those
                        // within the circle block cells. Under uniform scale the world spacing
                        // stays about 0.577.
                        tj += 1f / cachedTransform.localScale.magnitude;
                    }
                    ti += 1f / cachedTransform.localScale.magnitude;
                }
            }
        }

        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);
            // Runs after base.Load, and nothing here clears the blocked flags again.
            LockGrid();
        }

        private void OnDrawGizmosSelected()
        {
            // Keeps the previous gizmo color so it can be restored at the end.
            Color current = Gizmos.color;

            CapsuleCollider om = this.GetComponent<CapsuleCollider>();
            if (om != null) {
                float startx = (om.center.x - om.radius);
                float endx = (om.center.x + om.radius);
                float startz = (om.center.z - om.radius);
                float endz = (om.center.z + om.radius);

                float ti = startx;
                float tj = startz;

                Gizmos.color = Color.blue;
                Vector2 origin = new Vector2(om.center.x, om.center.z);
                while (endx >= ti) {
                    tj = startz;
                    while (endz >= tj) {
                        Vector2 point = new Vector2(ti, tj);
                        if (Vector2.Distance(point, origin) <= om.radius) {
                            Vector3 position = cachedTransform.TransformPoint(new Vector3(ti, 0f, tj));
                            position.y = GameController.instance.worldFacade.GetHeight(position.x, position.z);
                            Gizmos.DrawSphere(position, 0.1f);
                        }
                        tj += 1f / cachedTransform.localScale.magnitude;
                    }
                    ti += 1f / cachedTransform.localScale.magnitude;
                }
            }

            Gizmos.color = current;
        }
    }
}
