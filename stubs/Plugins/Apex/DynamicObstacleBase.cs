// Stand-in for Apex Path's DynamicObstacleBase (Apex.WorldGeometry): while enabled and activated, it blocks the grid cells
// under its area (its collider's bounds, widened by the sensitivity range), re-read once or every interval seconds.
using System.Collections.Generic;
using UnityEngine;

namespace Apex.WorldGeometry
{
    public abstract class DynamicObstacleBase : MonoBehaviour
    {
        public enum UpdateMode
        {
            OnRequest,
            FixedUpdate,
            Update,
            LateUpdate
        }

        public UpdateMode updateMode;
        public bool useGridObstacleSensitivity = true;
        public float customSensitivity;

        private readonly List<Cell> covered = new List<Cell>();
        private float interval, wait;
        private bool pending, repeat;

        public void ActivateUpdates(float? interval, bool repeat)
        {
            this.interval = interval ?? 0f;
            this.repeat = repeat;
            wait = 0f;
            pending = true;
        }

        protected virtual bool GetArea(out Bounds area)
        {
            Collider c = GetComponent<Collider>();
            area = c != null ? c.bounds : default(Bounds);
            return c != null && c.enabled;
        }

        protected virtual void FixedUpdate() { if (updateMode == UpdateMode.FixedUpdate) Tick(); }
        protected virtual void Update() { if (updateMode == UpdateMode.Update || updateMode == UpdateMode.OnRequest) Tick(); }
        protected virtual void LateUpdate() { if (updateMode == UpdateMode.LateUpdate) Tick(); }
        protected virtual void OnDisable() { Release(); }

        private void Tick()
        {
            if (!pending || (wait -= Time.deltaTime) > 0f) return;
            pending = repeat;
            wait = interval;
            Release();
            if (!GetArea(out Bounds area)) return;
            Cell lo = GridManager.instance.GetGrid(area.center)?.GetCell(area.center);
            if (lo == null) return;
            CellGrid g = lo.grid;
            float r = useGridObstacleSensitivity ? g.obstacleSensitivityRange : customSensitivity;
            Vector3 min = area.min - new Vector3(r, 0f, r), max = area.max + new Vector3(r, 0f, r);
            Cell a = g.GetCell(min, true), b = g.GetCell(max, true);
            for (int x = a.matrixPosX; x <= b.matrixPosX; x++)
            {
                for (int z = a.matrixPosZ; z <= b.matrixPosZ; z++)
                {
                    Vector3 p = g.Center(x, z);
                    if (p.x >= min.x && p.x <= max.x && p.z >= min.z && p.z <= max.z) covered.Add(g.CellAt(x, z));
                }
            }
            if (covered.Count == 0) covered.Add(lo);
            foreach (Cell c in covered) g.AddObstacle(c.matrixPosX, c.matrixPosZ, 1);
        }

        private void Release()
        {
            foreach (Cell c in covered) c.grid.AddObstacle(c.matrixPosX, c.matrixPosZ, -1);
            covered.Clear();
        }
    }
}
