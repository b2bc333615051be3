/*
 * Builds the border between room cells that have customData and the cells next to them that do
 * not. Each shared Voronoi half edge gets a row of pooled wall objects under one static edges
 * object, and the pathfinding grid along it is permanently blocked. Combine merges a list of mesh
 * filters into one world-space wall mesh.
 */
using UnityEngine;
using Voronoi;
using System.Collections.Generic;
using Apex.WorldGeometry;

namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadWorldEdges : BaseLoaderTask
    {
        /// <summary>
        /// Walls sit 1 unit to the side of the edge that faces site, at a fixed height of 47.2.
        /// Each is scaled by 2, with up to 0.3 extra on y, and given a random yaw.
        /// </summary>
        public void GenerateEdge(HalfEdge edge, Transform parentTransform, Vector2 site)
        {
            Vector2 start = new Vector2(edge.GetStartPoint().x, edge.GetStartPoint().y);
			Vector2 end = new Vector2(edge.GetEndPoint().x, edge.GetEndPoint().y);
			
            Vector2 dir = (end - start);

            Vector2 dirLeft = new Vector2(-dir.y, dir.x);
            Vector2 dirRight = new Vector2(dir.y, -dir.x);

            Vector2 dirN = dirRight;

            // Picks whichever perpendicular, added to start, lands closer to site. For edge (0,0)
            // to (10,0) with site (5,3), left (0,10) is about 8.6 away and right (0,-10) about
            // 13.9, so the normal is (0,1).
            if(Vector2.Distance(start + dirLeft, site) < Vector2.Distance(start + dirRight, site))
            {
                dirN = dirLeft;
            }

            dirN.Normalize();

            Vector2 pos = start;

            // An edge no longer than 3.5 gets a single wall 1.75 along it. The loop below then
            // never runs.
            if(Vector2.Distance(pos, end) <= 3.5f)
            {
                pos = Vector2.MoveTowards(pos, end, 3.5f / 2f);

                float height = 47.2f;

                float rot = UnityEngine.Random.Range(0f, 360f);

                int river = UnityEngine.Random.Range(2, 4);

                for(int k = 0; k < 1; k++)
                {
                    GameObject wall = GameController.instance.pooler.Fetch(GameController.instance.worldFacade.worldConfig.worldEdge, true);
                    wall.isStatic = true;

                    wall.transform.parent = parentTransform;
                    wall.transform.localScale = Vector3.one * 2 + Vector3.up * UnityEngine.Random.Range(0f, 0.3f);
                    wall.transform.localRotation = Quaternion.Euler(0, rot + 90 * k, 0);
                    wall.transform.position = new Vector3(pos.x + dirN.x * 1f, height - k * 2.5f, pos.y + dirN.y * 1f);
                }
            }

            bool f = true;

            // The first wall goes at start, then every 7 units, with MoveTowards stopping at end.
            // A 20-unit edge gets walls at 0, 7, 14 and 20.
            while(Vector2.Distance(pos, end) > 3.5f)
            {
                if(!f)
                {
                    pos = Vector2.MoveTowards(pos, end, 3.5f * 2);
                }

                float height = 47.2f;

                float rot = UnityEngine.Random.Range(0f, 360f);

                int river = UnityEngine.Random.Range(2, 4);

                for(int k = 0; k < 1; k++)
                {
                    GameObject wall = GameController.instance.pooler.Fetch(GameController.instance.worldFacade.worldConfig.worldEdge, true);
                    wall.isStatic = true;

                    wall.transform.parent = parentTransform;
                    wall.transform.localScale = Vector3.one * 2 + Vector3.up * UnityEngine.Random.Range(0f, 0.3f);
                    wall.transform.localRotation = Quaternion.Euler(0, rot + 90 * k, 0);
                    wall.transform.position = new Vector3(pos.x + dirN.x * 1f, height - k * 2.5f, pos.y + dirN.y * 1f);
                }

                f = false;
            }
            
            float yOff = 3;
            Terrain ter = GameController.instance.worldFacade.terrainGenerator.GetTerrain();
            var grid = ter.gameObject.GetComponent<GridComponent>().grid;

            // Walks the edge again in 0.4 steps and blocks every grid cell within 3 units on each
            // axis, sampled every 0.5. It stops within 0.5 of end, and positions outside the grid
            // are skipped.
            pos = start;

            while(Vector2.Distance(pos, end) > 0.5f)
            {
                for(float xx = pos.x - yOff; xx <= pos.x + yOff; xx += 0.5f)
                {
                    for(float yy = pos.y - yOff; yy <= pos.y + yOff; yy += 0.5f)
                    {
                        var cell = grid.GetCell(new Vector3(xx, 0, yy));

                        if(cell == null)
                        {
                            continue;
                        }

                        if(!cell.isPermanentlyBlocked)
                        {
                            cell.isPermanentlyBlocked = true;
                        }
                    }
                }

                pos = Vector2.MoveTowards(pos, end, 0.4f);
            }
        }

        public override int Tick()
        {
            GameObject edges = new GameObject("edges");
            edges.isStatic = true;
            
            // Neighbour ids are used directly as indexes into cells.
            var cells = GameController.instance.worldFacade.roomDistribution.GetCells();
            
            for(int i = 0; i < cells.Count; i++)
            {
                // Only cells without customData that touch at least one cell with customData
                // produce edges.
                if(cells[i].customData != null)
                {
                    continue;
                }
                
                bool flag = false;
                
                foreach(int p in cells[i].GetNeighborIds())
                {
                    if(cells[p].customData != null)
                    {
                        flag = true;
                        break;
                    }
                }
                
                if(!flag)
                {
                    continue;
                }
                
                foreach(HalfEdge edge in cells[i].halfEdges)
                {
                    foreach(int j in cells[i].GetNeighborIds())
                    {
                        if(cells[j].customData != null)
                        {
							// A half edge is built only when a customData neighbour's site lies on
							// one of its two sides, which means the edge is shared with that
							// neighbour.
							if(cells[j].site == edge.edge.lSite || cells[j].site == edge.edge.rSite)
							{
								GenerateEdge(edge, edges.transform, new Vector2(cells[j].site.x, cells[j].site.y));
							}
                        }
                    }
                }
            }

            return 100;
        }

        /// <summary>
        /// Does nothing for an empty list. Otherwise it builds a new wall object at the origin
        /// holding all meshes in world space, using the first filter's material.
        /// </summary>
        public void Combine(List<MeshFilter> filters)
        {
            if(filters.Count == 0)
            {
                return;
            }

            CombineInstance[] combine = new CombineInstance[filters.Count];

            for(int i = 0; i < filters.Count; i++)
            {
                combine[i].mesh = filters[i].sharedMesh;
                combine[i].transform = filters[i].transform.localToWorldMatrix;
            }

            GameObject go = new GameObject("wall");
            MeshFilter filter = go.AddComponent<MeshFilter>();
            MeshRenderer rend = go.AddComponent<MeshRenderer>();

            rend.sharedMaterial = filters[0].GetComponent<MeshRenderer>().sharedMaterial;
            filter.mesh = new Mesh();
            filter.mesh.CombineMeshes(combine);
        }
    }
}
