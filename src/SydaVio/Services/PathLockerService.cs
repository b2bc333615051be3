/*
 * Keeps a lock counter per cell of the first pathfinding grid, so several callers can block the
 * same cell independently. A cell is marked permanently blocked when its counter leaves zero, and
 * unblocked only when the counter returns to zero. Each lock therefore needs exactly one matching
 * unlock.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.DungeonGenerator;
using SydaVio.UI.UISystem;
using Apex.WorldGeometry;
using System.Linq;

namespace SydaVio.Services
{
    public class PathLockerService : BaseService
    {
        Map2D map;

        public PathLockerService()
        {

        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();

            var grid = GridManager.instance.grids.First();
            map = new Map2D(grid.sizeX, grid.sizeZ);
        }

        /// <summary>
        /// Блокировка клетки
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="lockFlag"></param>
        public void LockCell(Cell cell, bool lockFlag)
        {
            // If LockCell runs before OnServiceStart, the map is built here from the first grid.
            // Without a grid, the call does nothing.
            if (map == null)
            {
                var grid = GridManager.instance.grids.First();
                if (grid != null)
                {
                    map = new Map2D(grid.sizeX, grid.sizeZ);
                }
                if (map == null)
                {
                    return;
                }
            }

            // Example: two locks take the counter from 0 to 1 to 2 and set the block on the first.
            // One unlock leaves 1 and the cell stays blocked; the second unlock reaches 0 and
            // clears the block.
            if(lockFlag)
            {
                if(map.GetCell(cell.matrixPosX, cell.matrixPosZ) == 0)
                {
                    cell.isPermanentlyBlocked = true;
                }
                map.SetCell(cell.matrixPosX, cell.matrixPosZ, map.GetCell(cell.matrixPosX, cell.matrixPosZ) + 1);
            }
            else
            {
                map.SetCell(cell.matrixPosX, cell.matrixPosZ, map.GetCell(cell.matrixPosX, cell.matrixPosZ) - 1);
                if(map.GetCell(cell.matrixPosX, cell.matrixPosZ) == 0)
                {
                    cell.isPermanentlyBlocked = false;
                }
            }
        }
    }
}
