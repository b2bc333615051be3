using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.NewScattering
{
    // Circles on a width x height plane, hashed into square cells; a 3D position maps to (x, z).
    public class SpatialHashMap<T> where T : class, ISpatialData
    {
        private class Entry
        {
            public LinkedListNode<T> node;
            public int[] cells;
        }

        public readonly int width;
        public readonly int height;
        private readonly int m_CellSize;
        private readonly int m_Columns;
        private readonly int m_Rows;
        private readonly List<T>[] m_Cells;
        private readonly LinkedList<T> m_All = new LinkedList<T>();
        /// <summary>
        /// Keyed by reference, so an ISpatialData that overrides Equals is still held per instance.
        /// </summary>
        private readonly Dictionary<T, Entry> m_Entries = new Dictionary<T, Entry>(ReferenceEqualityComparer.Instance);

        public SpatialHashMap(int width, int height, int cellSize)
        {
            this.width = width;
            this.height = height;
            // A cellSize below 1 becomes 1, and there is at least one column and one row even for
            // a zero width or height. Example: width 100 with cellSize 30 gives 4 columns.
            m_CellSize = Mathf.Max(1, cellSize);
            m_Columns = Mathf.Max(1, Mathf.CeilToInt((float)width / m_CellSize));
            m_Rows = Mathf.Max(1, Mathf.CeilToInt((float)height / m_CellSize));
            m_Cells = new List<T>[m_Columns * m_Rows];
        }

        private int Column(float x)
        {
            // Positions off the plane are clamped, so objects beyond the border are hashed into
            // the edge cells rather than rejected.
            return Mathf.Clamp(Mathf.FloorToInt(x / m_CellSize), 0, m_Columns - 1);
        }

        private int Row(float y)
        {
            return Mathf.Clamp(Mathf.FloorToInt(y / m_CellSize), 0, m_Rows - 1);
        }

        /// <summary>
        /// This returns every cell the circle's bounding square touches, row by row. Example:
        /// cellSize 10, position (15, 5), radius 6 gives columns 0..2 and rows 0..1 (the -1 row is
        /// clamped to 0), which is 6 cells.
        /// </summary>
        private List<int> CellsOf(Vector2 position, float radius)
        {
            List<int> cells = new List<int>();
            for (int y = Row(position.y - radius); y <= Row(position.y + radius); y++)
            {
                for (int x = Column(position.x - radius); x <= Column(position.x + radius); x++)
                {
                    cells.Add(y * m_Columns + x);
                }
            }
            return cells;
        }

        public void Insert(T data)
        {
            // Re-inserting drops the old cells first, so an object is never listed twice and a
            // move needs only another Insert.
            if (m_Entries.ContainsKey(data))
            {
                Remove(data);
            }
            int[] cells = CellsOf(data.GetPosition(), data.GetRadius()).ToArray();
            foreach (int c in cells)
            {
                (m_Cells[c] ?? (m_Cells[c] = new List<T>())).Add(data);
            }
            m_Entries[data] = new Entry { node = m_All.AddLast(data), cells = cells };
            data.SetupIndices(cells);
        }

        public void Remove(T data)
        {
            Entry entry;
            if (!m_Entries.TryGetValue(data, out entry))
            {
                return;
            }
            foreach (int c in entry.cells)
            {
                // Every index in entry.cells had its list created by Insert, so m_Cells[c] is
                // never null here.
                m_Cells[c].Remove(data);
            }
            m_All.Remove(entry.node);
            m_Entries.Remove(data);
            data.SetupIndices(new int[0]);
        }

        // Re-hashes an object that has moved (GameEntity.Update). One not held yet is added only when it is an attackable
        // body that no factory puts in (the hero's characters, the Giant's legs); the PlayerEntity, a spell's bomb and what
        // EntityFactory made out of the world stay out.
        public void UpdatePosition(T data)
        {
            if (m_Entries.ContainsKey(data) || data is SydaVio.Interfaces.IAttackable)
            {
                Insert(data);
            }
        }

        public List<T> GetAllDatas()
        {
            // This is a copy, so callers may insert or remove while iterating it.
            return new List<T>(m_All);
        }

        // Every held object whose circle meets the given one, in insertion order per cell; destroyed Unity objects are dropped.
        public List<T> Query(Vector2 position, float radius)
        {
            List<T> result = new List<T>();
            // An object spanning several cells is tested and returned only once.
            HashSet<T> seen = new HashSet<T>(ReferenceEqualityComparer.Instance);
            List<T> dead = null;
            foreach (int c in CellsOf(position, radius))
            {
                if (m_Cells[c] == null)
                {
                    continue;
                }
                foreach (T item in m_Cells[c])
                {
                    if (!seen.Add(item))
                    {
                        continue;
                    }
                    // Unity's overloaded == reports a destroyed object as null while the reference
                    // is still alive. Such items are gathered and removed after the loop, because
                    // removing from m_Cells[c] while enumerating it would throw.
                    if (item is Object o && o == null)
                    {
                        (dead ?? (dead = new List<T>())).Add(item);
                    }
                    else if (item.IntersectsWith(position, radius))
                    {
                        result.Add(item);
                    }
                }
            }
            if (dead != null)
            {
                dead.ForEach(Remove);
            }
            return result;
        }

        /// <summary>
        /// Only x and z are used; y is ignored.
        /// </summary>
        public List<T> Query(Vector3 position, float radius = 1f)
        {
            return Query(new Vector2(position.x, position.z), radius);
        }

        // The objects that overlap the given one, itself left out.
        public List<T> Query(T data)
        {
            List<T> result = Query(data.GetPosition(), data.GetRadius());
            result.Remove(data);
            return result;
        }

        // A place near position where a circle of radius meets nothing: position itself when free (and minDistance is 0),
        // else up to tryCount random places between minDistance and maxDistance away; position when none is free.
        public Vector3 GetFreePlace(Vector3 position, float radius, float maxDistance = 5f, int tryCount = 10, float minDistance = 0f)
        {
            if (minDistance <= 0f && Query(position, radius).Count == 0)
            {
                return position;
            }
            for (int i = 0; i < tryCount; i++)
            {
                float angle = Random.Range(0f, Mathf.PI * 2f);
                // Max keeps the range from inverting: when maxDistance is below minDistance, every
                // candidate lies exactly minDistance away.
                float distance = Random.Range(minDistance, Mathf.Max(minDistance, maxDistance));
                Vector3 candidate = position + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * distance;
                if (Query(candidate, radius).Count == 0)
                {
                    return candidate;
                }
            }
            // Returning position does not prove the place is free; it is also the fallback when
            // every try was blocked.
            return position;
        }
    }
}
