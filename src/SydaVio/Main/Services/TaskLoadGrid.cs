/*
 * Loader task that builds the pathfinding grid over the terrain and then marks unwalkable cells.
 * The first Tick creates the grid and starts its initialisation, whose completion callback sets
 * isComplete. Tick reports 0 until then and 100 afterwards. Once the grid is complete, a Tick
 * walks every cell centre and permanently blocks cells with no room and cells whose terrain slope
 * exceeds 35 degrees.
 */
using SydaVio.Core;
using SydaVio.Core.LoaderTasks;
using Apex.WorldGeometry;
using UnityEngine;
using SydaVio.Main.Helpers;
using SydaVio.Helpers;

namespace SydaVio.Main.Services
{
    public class TaskLoadGrid: BaseLoaderTask
    {
        bool isComplete = false;
        bool isStarted = false;
        Apex.WorldGeometry.GridComponent grid;

        void CreateGrid()
        {
            // Cell size is 1, and the grid spans the whole square world, centred at half the world
            // size on X and Z.
            var cellSize = 1;

            var config = new Apex.WorldGeometry.GridConfig()
            {
                cellSize = cellSize,
                generateHeightmap = false,
                heightLookupType = HeightLookupType.QuadTree,
                heightLookupMaxDepth = 1,
                lowerBoundary = 0f,
                upperBoundary = 0.1f,
                obstacleSensitivityRange = 0f,
                sizeX = GameController.instance.worldFacade.worldSize,
                sizeZ = GameController.instance.worldFacade.worldSize,
                subSectionsX = 2,
                subSectionsZ = 2,
                subSectionsCellOverlap = 2,
                origin = new Vector3(GameController.instance.worldFacade.worldSize / 2.0f, 50f, GameController.instance.worldFacade.worldSize / 2.0f),
            };

            // The grid component is created on the terrain object, which is where Tick later reads
            // it back from.
            var terrainGo = GameController.instance.worldFacade.terrainGenerator.GetTerrain().gameObject; 

            grid = GridComponent.Create(terrainGo, config);

            grid.Initialize(200, g =>
            {
                isComplete = true;
            });
        }

        public TaskLoadGrid()
        {
            isComplete = false;
            isStarted = false;
        }

        public override int Tick()
        {
            // isStarted guards CreateGrid, so the grid is built only once even though Tick is
            // polled repeatedly.
            if (!isStarted)
            {
                isStarted = true;
                CreateGrid();
            }

            if (isComplete)
            {
                var terrain = GameController.instance.worldFacade.terrainGenerator.GetTerrain();
                var pathgrid = terrain.gameObject.GetComponent<GridComponent>().grid;

                // Samples at cell centres: with cell size 1 and world size 4, x and z take the
                // values 0.5, 1.5, 2.5 and 3.5.
                for (float x = grid.cellSize / 2.0f; x < GameController.instance.worldFacade.worldSize; x += grid.cellSize)
                {
                    for (float z = grid.cellSize / 2.0f; z < GameController.instance.worldFacade.worldSize; z += grid.cellSize)
                    {
                        bool isRoomExists = GameController.instance.worldFacade.roomDistribution.IsRoomExists(x, z);

                        var cell = pathgrid.GetCell(new Vector3(x, 0, z));
                        if (!isRoomExists)
                        {
                            // Points with no cell are skipped here and in the slope test.
                            if (!(cell is null))
                            {
                                cell.isPermanentlyBlocked = true;
                            }
                        }

                        if (!(cell is null) && !cell.isPermanentlyBlocked)
                        {
                            // Casts down from height 300 against the Terrain layer only, so other
                            // colliders do not affect the slope test.
                            var ray = new Ray(new Vector3(x, 300, z), Vector3.down);
                            RaycastHit hit;
                            if (Physics.Raycast(ray, out hit, float.MaxValue, 1 << LayerMask.NameToLayer("Terrain")))
                            {
                                var angle = Vector3.Angle(Vector3.up, hit.normal);
                                // The angle between up and the surface normal is the slope: a cell
                                // on a 40 degree incline is blocked, while one on 30 degrees stays
                                // open.
                                if (angle > 35.0f)
                                {
                                    cell.isPermanentlyBlocked = true;
                                }
                            }
                        }

                    }
                }
            }

            return isComplete ? 100 : 0;
        }

    }
}
