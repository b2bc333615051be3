/*
 * Permanently blocks navigation grid cells under the rectangles described by the object's
 * DynamicObstacleMarker components when OnLoad is called. It draws the sampled points as gizmos
 * once those markers have been collected. Each rectangle is walked in local XZ space in half-unit
 * steps, transformed to world space and looked up in the grid at a fixed height of 50.
 */
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;
using Apex.WorldGeometry;
using Assets.Scripts.goliath.core.utils;

namespace SydaVio.Entities.Constructions
{
    public class SimpleConstructionEntity : GameEntity
    {
        /// <summary>
        /// Filled by LockGrid, and gizmo drawing shows nothing until it has been filled.
        /// </summary>
        List<DynamicObstacleMarker> dynamicObstacleMarkers = new List<DynamicObstacleMarker>();

        private void LockGrid()
        {

            DynamicObstacleMarker[] om = this.GetComponents<DynamicObstacleMarker>();
            // Markers are appended to the list on each LockGrid call.
            if(om != null && om.Length > 0) {
                dynamicObstacleMarkers.AddRange(om);
            }

            Vector3 pos = cachedTransform.position;
            // Grid lookups use y = 50 rather than the terrain height.
            pos.y = 50f;
            IGrid grid = GridManager.instance.GetGrid(pos);

            if (dynamicObstacleMarkers.Count > 0 && grid != null) {
                for (int j = 0; j < dynamicObstacleMarkers.Count; j++) {
                    // Marker offset and size are 2D, with their y used as the local z axis. For
                    // example, size (2, 1) at offset (0, 0) gives x from -1 to 1 and z from -0.5
                    // to 0.5, which is 5 by 3 = 15 sample points.
                    float startx = (dynamicObstacleMarkers[j].offset.x - (dynamicObstacleMarkers[j].size.x / 2));
                    float endx = (dynamicObstacleMarkers[j].offset.x + (dynamicObstacleMarkers[j].size.x / 2));
                    float startz = (dynamicObstacleMarkers[j].offset.y - (dynamicObstacleMarkers[j].size.y / 2));
                    float endz = (dynamicObstacleMarkers[j].offset.y + (dynamicObstacleMarkers[j].size.y / 2));

                    float ti = startx;
                    float tj = startz;
                    while (endx >= ti) {
                        tj = startz;
                        while (endz >= tj) {
                            Vector3 position = cachedTransform.TransformPoint(new Vector3(ti, 0f, tj));
                            position.y = 50f;


                            Cell c = grid.GetCell(position);
                            if (c != null) {
                                c.isPermanentlyBlocked = true;
                            }

                            // The step is fixed at 0.5 local units, so scaling the object spreads
                            // the samples apart in world space.
                            tj += 0.5f;
                        }
                        ti += 0.5f;
                    }
                }
            }
        }

        public void OnLoad(SpaceStorage storage)
        {
            LockGrid();
        }

        /// <summary>
        /// This empty override replaces the base PreDestroy, which is therefore not called.
        /// </summary>
        public override void PreDestroy()
        {
        }

        private void OnDrawGizmosSelected()
        {
            Color current = Gizmos.color;

            if (dynamicObstacleMarkers.Count > 0) {
                for (int k = 0; k < dynamicObstacleMarkers.Count; k++) {
                    float startx = (dynamicObstacleMarkers[k].offset.x - (dynamicObstacleMarkers[k].size.x / 2));
                    float endx = (dynamicObstacleMarkers[k].offset.x + (dynamicObstacleMarkers[k].size.x / 2));
                    float startz = (dynamicObstacleMarkers[k].offset.y - (dynamicObstacleMarkers[k].size.y / 2));
                    float endz = (dynamicObstacleMarkers[k].offset.y + (dynamicObstacleMarkers[k].size.y / 2));

                    float ti = startx;
                    float tj = startz;

                    Gizmos.color = Color.blue;

                    while (endx >= ti) {
                        tj = startz;
                        while (endz >= tj) {
                            Vector3 position = cachedTransform.TransformPoint(new Vector3(ti, 0f, tj));
                            // Unlike LockGrid, the gizmos place points at the terrain height.
                            position.y = GameController.instance.worldFacade.GetHeight(position.x, position.z);
                            Gizmos.DrawSphere(position, 0.1f);

                            tj += 0.5f;
                        }
                        ti += 0.5f;
                    }

                }
            }

            Gizmos.color = current;
        }

    }
}
