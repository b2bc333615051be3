// Stand-in for Apex Path's GridManager (Apex.WorldGeometry): the registry of the initialized grids.
using System.Collections.Generic;
using UnityEngine;

namespace Apex.WorldGeometry
{
    public sealed class GridManager
    {
        public static readonly GridManager instance = new GridManager();

        private readonly List<IGrid> list = new List<IGrid>();

        public IEnumerable<IGrid> grids { get { return list; } }

        public IGrid GetGrid(Vector3 position)
        {
            foreach (IGrid g in list)
            {
                if (g.Contains(position)) return g;
            }
            return null;
        }

        internal void RegisterGrid(IGrid grid)
        {
            if (!list.Contains(grid)) list.Add(grid);
        }

        internal void UnregisterGrid(IGrid grid)
        {
            list.Remove(grid);
        }
    }
}
