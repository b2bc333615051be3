/*
 * Keeps the rooms of a world, builds or reloads a Voronoi graph of room cells through
 * PointGenerator, and answers which room covers a given point. Every room must be added with
 * AddRoom before GenerateCloud or LoadCloud, because loading finds rooms by XML path and throws
 * when one is missing. After either build, cells carrying customData are inserted into m_CellMap,
 * so GetRoom and IsRoomExists only test cells near the query point. SaveCloud flattens sites, room
 * points and per-cell room indices into a Hashtable that LoadCloud reads back under the same keys.
 */
using SydaVio.NewScattering;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Voronoi;

namespace SydaVio.WorldGenerator.Utils
{
    public class RoomDistribution
    {
        private List<SydaVio.WorldGenerator.Containers.WorldRoom> m_Rooms;

        private Voronoi.VoronoiGraph m_Graph;
        private SpatialHashMap<SpatialCell> m_CellMap;
        private VoronoiPoint[] m_RoomPoints;

        private int worldSize;
        private int voronoiResolution;
        private int borderSize;

        public RoomDistribution(int worldSize = 2000, int voronoiResolution = 100, int borderSize = 250)
        {
            this.worldSize = worldSize;
            this.voronoiResolution = voronoiResolution;
            this.borderSize = borderSize;

            m_Rooms = new List<SydaVio.WorldGenerator.Containers.WorldRoom>();
            // The hash map spans worldSize on both axes; its third argument is a quarter of
            // voronoiResolution rounded, 25 for the defaults.
            m_CellMap = new SpatialHashMap<SpatialCell>(worldSize, worldSize, Mathf.RoundToInt(voronoiResolution / 4.0f));
        }

        public void AddRoom(SydaVio.WorldGenerator.Containers.WorldRoom room)
        {
            m_Rooms.Add(room);
        }

        public void GenerateCloud(SydaVio.WorldGenerator.Containers.WorldConfig.eWorldType worldType = SydaVio.WorldGenerator.Containers.WorldConfig.eWorldType.WORLD_TYPE_NORMAL)
        {
            PointGenerator pointGenerator = new PointGenerator(worldSize, voronoiResolution, borderSize);

            m_Graph = pointGenerator.Generate(m_Rooms.ToArray(), worldType);

            m_RoomPoints = pointGenerator.GetRoomPoints();
            // Only cells tied to a room are indexed, so a lookup at a point inside a cell without
            // customData finds nothing.
            for(int i = 0 ; i < m_Graph.cells.Count; i++)
            {
                Cell cell = m_Graph.cells[i];
                if(cell.customData != null)
                {
                    m_CellMap.Insert(new SpatialCell(new Vector2(cell.site.x, cell.site.y), cell.GetRadius(), cell)); // spatial hashing -> we wanna find the current node instantly.
                }
            }
        }

        public List<SydaVio.WorldGenerator.Containers.WorldRoom> GetWorldRooms()
        {
            return m_Rooms;
        }

        public VoronoiPoint[] GetRoomPoints()
        {
            return m_RoomPoints;
        }

        public List<Cell> GetCells()
        {
            return m_Graph.cells;
        }

        public void LoadCloud(string path, Hashtable dtWorld)
        {
            LoadCloud(dtWorld);
        }

        public void LoadCloud(Hashtable dtWorld)
        {
            // Expects the layout SaveCloud writes: sp holds x, y, z per site, rp x, y per room
            // point, rr one radius per room, rn the room XML paths and ci one room index per cell.
            Hashtable dt = dtWorld["rd_cloud"] as Hashtable;

            List<float> sitePosList = dt["sp"] as List<float>;
            List<float> roomPosList = dt["rp"] as List<float>;
            List<float> roomRadiusList = dt["rr"] as List<float>;
            List<string> roomList = dt["rn"] as List<string>;
            List<int> cellCustomIndices = dt["ci"] as List<int>;

            List<Vector3> sites = new List<Vector3>();
            // Sites are packed three floats each, so site k starts at index 3k.
            for(int i = 0; i < sitePosList.Count; i +=3) 
            {
                sites.Add(new Vector3(sitePosList[i], sitePosList[i+1], sitePosList[i+2]));
            }

            List<VoronoiPoint> voronoiPoints = new List<VoronoiPoint>();
            List<SydaVio.WorldGenerator.Containers.WorldRoom> rt = new List<SydaVio.WorldGenerator.Containers.WorldRoom>();
            // Room points are rebuilt in rn order, and rt keeps that same order so the ci indices
            // saved against rn resolve to the right rooms.
            for(int i = 0; i < roomList.Count; ++i) 
            {
                string roomPath = roomList[i];
                SydaVio.WorldGenerator.Containers.WorldRoom room = null;

                // Linear search by XML path; if several added rooms share a path, the first one
                // added wins.
                for (int j = 0; j < m_Rooms.Count; j++)
                {
                    if (m_Rooms[j].GetXmlPath() == roomPath)
                    {
                        room = m_Rooms[j];
                        break;
                    }
                }

                // A saved room that was never added through AddRoom aborts the whole load.
                if(room == null) {
                    throw new System.Exception("ROOM NOT FOUND: " + roomPath);
                }
                rt.Add(room);

                // rp holds two floats per room, so room i reads entries 2i and 2i+1.
                VoronoiPoint vp = new VoronoiPoint(roomPosList[i*2], roomPosList[i*2+1], roomRadiusList[i], room);
                voronoiPoints.Add(vp);
            }

            PointGenerator pointGenerator = new PointGenerator(worldSize, voronoiResolution, borderSize);

            // Generate the cloud
            m_Graph = pointGenerator.GenerateLoad(m_Rooms.ToArray(), voronoiPoints, sites);

            m_RoomPoints = pointGenerator.GetRoomPoints();
            // modify the cell types if have any cases needed 
            if(cellCustomIndices != null)
            {
                // Entry i of ci is applied to m_Graph.cells[i], and a negative entry clears that
                // cell's room. An exception, such as an index past the end of either list, is
                // logged and stops the loop, leaving later cells as GenerateLoad produced them.
                try
                {
                    for (int i = 0; i < cellCustomIndices.Count; ++i)
                    {
                        m_Graph.cells[i].customData = cellCustomIndices[i] < 0 ? null : rt[cellCustomIndices[i]];
                    }
                }
                catch(System.Exception e) { Debug.Log(e.Message); }
            }

            // Indexes the restored room cells the same way GenerateCloud does.
            for (int i = 0; i < m_Graph.cells.Count; i++)
            {
                Cell cell = m_Graph.cells[i];
                if (cell.customData != null)
                {
                    m_CellMap.Insert(new SpatialCell(new Vector2(cell.site.x, cell.site.y), cell.GetRadius(), cell)); // spatial hashing -> we wanna find the current node instantly.
                }
            }
        }

        public void SaveCloud(string path, Hashtable dtWorld) {
            dtWorld["rd_cloud"] = SaveCloud();
        }
        /// <summary>
        /// Sites keep their z value, so a load restores all three components.
        /// </summary>
        public Hashtable SaveCloud()
        {
            List<float> sitePosList = new List<float>();

            for(int i = 0; i < m_Graph.cells.Count; i++) {
                sitePosList.Add(m_Graph.cells[i].site.x);
                sitePosList.Add(m_Graph.cells[i].site.y);
                sitePosList.Add(m_Graph.cells[i].site.z);
            }

            List<float> roomPosList = new List<float>();
            List<float> roomRadiusList = new List<float>();
            List<string> roomList = new List<string>();

            for(int i = 0; i < m_RoomPoints.Length; i++) 
            {
                roomPosList.Add(m_RoomPoints[i].GetPosition().x);
                roomPosList.Add(m_RoomPoints[i].GetPosition().y);
                roomRadiusList.Add(m_RoomPoints[i].GetRadius());
                roomList.Add(m_RoomPoints[i].m_Room.GetXmlPath());
            }

            List<int> cellCustomIndices = new List<int>();
            // Each cell stores the position of its room's XML path in roomList, or -1 when it has
            // no room; IndexOf returns the first match, so rooms sharing a path collapse to one
            // index.
            for (int i = 0; i < m_Graph.cells.Count; i++)
            {
                int index = -1;
                if (m_Graph.cells[i].customData != null)
                {
                    index = roomList.IndexOf((m_Graph.cells[i].customData as SydaVio.WorldGenerator.Containers.WorldRoom).GetXmlPath()); 
                }
                cellCustomIndices.Add(index);
            }

            Hashtable retDt = new Hashtable();
            retDt.Add("sp", sitePosList);
            retDt.Add("rp", roomPosList);
            retDt.Add("rr", roomRadiusList);

            retDt.Add("rn", roomList);
            retDt.Add("ci", cellCustomIndices);

            return retDt;
        }

        public SydaVio.WorldGenerator.Containers.WorldRoom GetRoom(Vector2 pos)
        {
            return GetRoom(pos.x, pos.y);
        }
        /// <summary>
        /// Vector3 positions are read on the ground plane, with z taken as the second coordinate.
        /// </summary>
        public SydaVio.WorldGenerator.Containers.WorldRoom GetRoom(Vector3 pos)
        {
            return GetRoom(pos.x, pos.z);
        }
        /// <summary>
        /// Same containment test as GetRoom(float, float), reporting only whether a room cell was
        /// hit.
        /// </summary>
        public bool IsRoomExists(float x, float y)
        {
            List<SpatialCell> cells = m_CellMap.Query(new Vector2(x, y), 1);

            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].GetCell().PointIntersection(x, y) > -1)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Scans every indexed cell, compares customData by reference and returns that cell's site;
        /// Vector2.zero also comes back when no indexed cell holds the room.
        /// </summary>
        public Vector2 GetRoomPosition(SydaVio.WorldGenerator.Containers.WorldRoom room)
        {
            foreach(SpatialCell sc in m_CellMap.GetAllDatas())
            {
                if(sc.GetCell().customData == room) {
                    return sc.GetPosition();
                }
            }
            return Vector2.zero;
        }
        public SydaVio.WorldGenerator.Containers.WorldRoom GetRoom(float x, float y)
        {
            // Candidates come from the spatial hash around the point; the first whose
            // PointIntersection is not -1 decides the answer, and null comes back when none
            // contains the point.
            List<SpatialCell> cells = m_CellMap.Query(new Vector2(x, y), 1);

            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].GetCell().PointIntersection(x, y) > -1)
                {
                    return cells[i].GetCell().customData as SydaVio.WorldGenerator.Containers.WorldRoom;
                }
            }

            return null;
        }

        /// <summary>
        /// Minimum x and z over the bounds of room cells only, returned as (x, y); cells with
        /// bounds minimums (10, 40) and (-5, 60) give (-5, 40). With no room cells both stay
        /// float.MaxValue.
        /// </summary>
        internal Vector2 GetTopLeftVector()
        {
            Vector2 ret = new Vector2(float.MaxValue, float.MaxValue);

            for(int i = 0; i < m_Graph.cells.Count; i++) 
            {
                if (m_Graph.cells[i].customData != null)
                {
                    Bounds b = m_Graph.cells[i].GetBounds();
                    if (b.min.x < ret.x)
                    {
                        ret.x = b.min.x;
                    }
                    if (b.min.z < ret.y)
                    {
                        ret.y = b.min.z;
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// Mirror of GetTopLeftVector using bounds maximums, starting from float.MinValue so any
        /// room cell replaces it.
        /// </summary>
        internal Vector2 GetBottomRightVector()
        {
            Vector2 ret = new Vector2(float.MinValue, float.MinValue);

            for (int i = 0; i < m_Graph.cells.Count; i++)
            {
                if (m_Graph.cells[i].customData != null)
                {
                    Bounds b = m_Graph.cells[i].GetBounds();
                    if (b.max.x > ret.x)
                    {
                        ret.x = b.max.x;
                    }
                    if (b.max.z > ret.y)
                    {
                        ret.y = b.max.z;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Stores every added room's XML path under rl, in AddRoom order.
        /// </summary>
        internal void SaveRooms(string p, Hashtable dtWorld)
        {
            string[] paths = new string[m_Rooms.Count];
            for (int i = 0; i < m_Rooms.Count; i++)
            {
                paths[i] = m_Rooms[i].GetXmlPath();
            }

            dtWorld["rl"] = paths;
        }

        /// <summary>
        /// Returns the array SaveRooms wrote, or null when rl is missing or is not a string array.
        /// </summary>
        internal string[] LoadRooms(string p, Hashtable dtWorld)
        {
            return dtWorld["rl"] as string[];
        }
    }
}
