// Stand-in for Apex Path's GridComponent (Apex.WorldGeometry): builds its grid on Initialize and registers it with GridManager.
using System;
using UnityEngine;

namespace Apex.WorldGeometry
{
    public class GridComponent : MonoBehaviour
    {
        public GridConfig config = new GridConfig();

        public IGrid grid { get; private set; }
        public float cellSize { get { return config.cellSize; } }

        public static GridComponent Create(GameObject host, GridConfig cfg)
        {
            GridComponent c = host.AddComponent<GridComponent>();
            c.config = cfg;
            return c;
        }

        // The whole grid is built at once, so the callback comes before this returns.
        public void Initialize(int maxMillisecondsUsedPerFrame, Action<GridComponent> callback)
        {
            if (grid != null) GridManager.instance.UnregisterGrid(grid);
            grid = new CellGrid(config.origin, config.sizeX, config.sizeZ, config.cellSize, config.obstacleSensitivityRange);
            GridManager.instance.RegisterGrid(grid);
            callback?.Invoke(this);
        }

        protected virtual void OnDestroy()
        {
            if (grid != null) GridManager.instance.UnregisterGrid(grid);
        }
    }
}
