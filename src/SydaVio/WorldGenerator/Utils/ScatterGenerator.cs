/*
 * Places objects on a Voronoi room layout and then paints the terrain under them. ScatterPoints
 * stamps each room's heightmap into the terrain and inserts the room's objects as static entries
 * in a shared spatial map. ScatterBackground fills room cells with loose objects, pushes
 * overlapping ones apart with Resolve, and prunes the ones that still clash or stray outside their
 * cell. RegisterTextures then builds one brush per texture name. The drawing calls run between
 * DrawTexturesStart, which reads the terrain's alphamaps and detail layers into fields, and
 * DrawTexturesStop, which writes them back, so every brush edits the same buffers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SydaVio.WorldGenerator;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Core;
using SydaVio.WorldGenerator.Containers;
using SydaVio.NewScattering;
using System;
using Object = UnityEngine.Object;
using Voronoi;
using goliath.core.databases;
using System.IO;
using Texture2DExtensions = SydaVio.Extensions.Texture2DExtensions;



namespace SydaVio.WorldGenerator.Utils
{
    /// <summary>
    /// One circular entry in the spatial map, plus its scatter payload. isStatic marks room
    /// objects: Resolve never pushes them and the pruning in ScatterBackground never removes them.
    /// isResolved is reused as a work flag, first by Resolve and then by the priority filter. force
    /// collects a displacement until Move applies it.
    /// </summary>
    public class ScatterGeneratorObject : SpatialData
    {
        internal bool isResolved;
        internal Vector2 force;
        internal bool isStatic;
        internal Hashtable data;
        internal Cell cell;
        internal Vector3 rotation;
        internal string id;
        /// <summary>
        /// Random.Range with int arguments excludes the maximum, so this is 0 to 999. It only
        /// breaks ties between overlapping non-static objects during filtering.
        /// </summary>
        internal int randPriority;

        public ScatterGeneratorObject(string id, Vector2 position, float radius, Hashtable data, Cell cell, Vector3 rotation) : base(position, radius)
        {
            this.id = id;
            this.data = data;
            this.cell = cell;
            this.rotation = rotation;
            this.randPriority = UnityEngine.Random.Range(0, 1000);
        }

        /// <summary>
        /// Writes the position directly. Resolve calls SetX and SetY only between removing the
        /// object from the map and inserting it again.
        /// </summary>
        public void SetX(float x)
        {
            position.x = x;
        }

        public void SetY(float y)
        {
            position.y = y;
        }

        /// <summary>
        /// Applies the whole accumulated push in one step and clears it, so the next Resolve pass
        /// starts again from zero.
        /// </summary>
        internal void Move()
        {
            position += force;
            force = Vector2.zero;
        }
    }

    public class ScatterGenerator
    {
        private int m_WorldSize;
        /// <summary>
        /// Holds every placed object, static and loose. ScatterBackground, RegisterTextures and
        /// DrawTexturesOnObjects all read from this one map.
        /// </summary>
        private SpatialHashMap<ScatterGeneratorObject> m_Map;
        /// <summary>
        /// Keyed by the texture string exactly as it appears in the room or object data, with case
        /// kept. Detail brushes use a ":detail:" prefix on the key.
        /// </summary>
        private Dictionary<string, TerrainBrush> m_BrushHash = new Dictionary<string, TerrainBrush>();

        public ScatterGenerator(int worldSize)
        {
            this.m_WorldSize = worldSize;
            this.m_Map = new SpatialHashMap<ScatterGeneratorObject>(m_WorldSize, m_WorldSize, 10);
        }

        /// <summary>
        /// Returns a new array of swapped dimensions, and the ref argument itself is never
        /// reassigned. Source [i, j] lands at [j, rows-1-i]. For a 2x3 input, [0,0] moves to [0,1]
        /// and [1,0] moves to [0,0], giving a 3x2 result.
        /// </summary>
        public float[,] RotateHeightMap90(ref float[,] array)
        {
            float[,] newArray = new float[array.GetLength(1), array.GetLength(0)];
            for (int i = array.GetLength(0) - 1; i >= 0; i--)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    newArray[j, array.GetLength(0) - 1 - i] = array[i, j];
                }
            }
            return newArray;
        }

        public float[,] RotateHeightMap180(ref float[,] array)
        {
            // Two quarter turns, each allocating a fresh array.
            float[,] array2 = this.RotateHeightMap90(ref array);
            return this.RotateHeightMap90(ref array2);
        }

        public float[,] RotateHeightMap270(ref float[,] array)
        {
            // Three quarter turns. Each step feeds the previous result into the next.
            float[,] array2 = this.RotateHeightMap90(ref array);
            array2 = this.RotateHeightMap90(ref array2);
            return this.RotateHeightMap90(ref array2);
        }

        /// <summary>
        /// Checks fixed marker bytes and the two-dimension shape, and throws SerializationException
        /// on any mismatch. The skipped bytes are not checked.
        /// </summary>
        private static float[,] ReadHeightmap(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            // Serialization header record, then a rectangular array of primitive singles
            if (reader.ReadByte() != 0) throw new System.Runtime.Serialization.SerializationException("Unexpected heightmap header.");
            reader.ReadBytes(16);
            if (reader.ReadByte() != 7) throw new System.Runtime.Serialization.SerializationException("Unexpected heightmap record.");
            reader.ReadInt32();
            if (reader.ReadByte() != 2 || reader.ReadInt32() != 2) throw new System.Runtime.Serialization.SerializationException("Unexpected heightmap array shape.");
            int width = reader.ReadInt32();
            int height = reader.ReadInt32();
            if (reader.ReadByte() != 0 || reader.ReadByte() != 11) throw new System.Runtime.Serialization.SerializationException("Unexpected heightmap element type.");
            // Rejects negative sizes and any array larger than the bytes left in the stream. The
            // product is taken in long so large dimensions cannot overflow. For example, width 3
            // and height 2 need 24 bytes to remain.
            if (width < 0 || height < 0 || (long)width * height * 4 > stream.Length - stream.Position)
                throw new System.Runtime.Serialization.SerializationException("Invalid heightmap size.");
            float[,] result = new float[width, height];
            // Values are stored with the first index outermost, so the second index varies
            // fastest.
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    result[x, y] = reader.ReadSingle();
            return result;
        }

        /// <summary>
        /// For each room point, optionally overwrites the terrain heights inside the room's circle
        /// with a stored heightmap. It then inserts the room prefab and its third-level descendants
        /// as static map entries, which later scattering avoids.
        /// </summary>
        public void ScatterPoints(RoomDistribution roomDistribution)
        {
            VoronoiPoint[] roomPoints = roomDistribution.GetRoomPoints();
            for (int i = 0; i < roomPoints.Length; i++)
            {
                if (roomPoints[i].m_Room.IsHeightmapExists() == true)
                {
                    Terrain terrain = GameController.instance.worldFacade.terrainGenerator.GetTerrain();
                    Vector3 center = new Vector3(roomPoints[i].GetPosition().x, 0, roomPoints[i].GetPosition().y);
                    float radius = roomPoints[i].m_Room.GetPoint().GetRadius();
                    // Covers the square around the circle. The loops use <, so with center x 50
                    // and radius 10 the columns run 40 to 59.
                    int fillx = Mathf.FloorToInt(center.x - radius);
                    int fillz = Mathf.FloorToInt(center.z - radius);
                    int filltox = Mathf.FloorToInt(center.x + radius);
                    int filltoz = Mathf.FloorToInt(center.z + radius);

                    // The file is read whole and closed before the terrain is touched.
                    FileStream fileStream = new FileStream(roomPoints[i].m_Room.GetHeightmapFileName(), FileMode.Open, FileAccess.Read);
                    float[,] heightmap = ReadHeightmap(fileStream);

                    DebugProfileTimer.StaticStart("ROTATE HEIGHT MAP");
                    int rotTimes = 0;
                    rotTimes = roomPoints[i].m_Room.GetPoint().GetRotationType();
                    // The room's rotation type counts quarter turns, so a type of 2 rotates the
                    // stored heightmap by 180 degrees before stamping.
                    for (int j = 0; j < rotTimes; j++) heightmap = RotateHeightMap90(ref heightmap);
                    DebugProfileTimer.StaticResult();

                    fileStream.Close();


                    // Reads the full terrain height grid so that one SetHeights call per room can
                    // write it back.
                    float[,] terrainHeights = terrain.terrainData.GetHeights(0, 0, terrain.terrainData.heightmapWidth, terrain.terrainData.heightmapHeight);
                    // Converts world units to heightmap samples, and the same factor is applied to
                    // both axes. For a heightmap width of 513 over a size.x of 1024, world x 100
                    // maps to sample 50.
                    float scale = terrain.terrainData.heightmapWidth / terrain.terrainData.size.x;

                    for (int x = fillx; x < filltox; x++)
                    {
                        // A heightmap smaller than the square just leaves the remaining terrain
                        // untouched.
                        if (x - fillx >= heightmap.GetLength(0)) continue;
                        for (int z = fillz; z < filltoz; z++)
                        {
                            if (z - fillz >= heightmap.GetLength(1)) continue;

                            if (x - fillx < 0) continue;
                            if (z - fillz < 0) continue;
                            float height = heightmap[x - fillx, z - fillz];
                            int X = Mathf.FloorToInt(scale * x);
                            int Z = Mathf.FloorToInt(scale * z);
                            float value = Vector2.Distance(new Vector2(x, z), new Vector2(center.x, center.z));
                            // Only samples inside the circle are stamped, so the square's corners
                            // keep their old heights.
                            if (value < radius)
                            {
                                // Unity height arrays are indexed [row, column], which is z then
                                // x, hence the swapped order. Anything outside the grid is
                                // dropped.
                                if (Z >= terrainHeights.GetLength(0) ||
                                    X >= terrainHeights.GetLength(1) || Z < 0 || X < 0) continue;
                                terrainHeights[Z, X] = height;
                            }
                        }
                    }
                    terrain.terrainData.SetHeights(0, 0, terrainHeights);
                }

                // This runs for every room point, whether or not it has a heightmap.
                WorldPrefab tempPrefab = roomPoints[i].m_Room.GetPoint();


                float rotationRadians = 0f;
                if (tempPrefab.IsGlobalRotation()) rotationRadians = UnityEngine.Random.Range(0, 360) * Mathf.Deg2Rad;
                // For rotation type 1, this gives -pi/2. Offsets rotate by that angle, and the
                // object's Y rotation gains +90 degrees so its facing matches.
                rotationRadians = -tempPrefab.GetRotationType() * 90 * Mathf.Deg2Rad;

                // The room prefab's own entry sits at the point's position plus the rotated
                // offset. It has no cell.
                ScatterGeneratorObject data = new ScatterGeneratorObject(tempPrefab.GetName(),
                    roomPoints[i].GetPosition() + tempPrefab.GetOffset().RotateAroundY(rotationRadians), tempPrefab.GetRadius(), tempPrefab.GetData(), null, tempPrefab.GetRotation() - Vector3.up * rotationRadians * Mathf.Rad2Deg);
                data.isStatic = true;
                m_Map.Insert(data);

                // Only objects exactly three levels below the room prefab are inserted. The first
                // and second levels are walked through but never placed.
                foreach (WorldPrefab child in tempPrefab.GetObjects())
                    foreach (WorldPrefab child2 in child.GetObjects())
                        foreach (WorldPrefab child3 in child2.GetObjects())
                        {
                            ScatterGeneratorObject data2 = new ScatterGeneratorObject(child3.GetName(),
                            roomPoints[i].GetPosition() + child3.GetOffset().RotateAroundY(rotationRadians), child3.GetRadius(), child3.GetData(), null, child3.GetRotation() - Vector3.up * rotationRadians * Mathf.Rad2Deg);
                            data2.isStatic = true;
                            m_Map.Insert(data2);
                        }
            }
        }


        /// <summary>
        /// Order matters: scatter loose objects into the room cells, relax the overlaps, then
        /// prune. The static room objects from ScatterPoints should already be in the map.
        /// </summary>
        public void ScatterBackground(RoomDistribution roomDistribution)
        {
            List<Cell> cells = roomDistribution.GetCells();
            for (int i = 0; i < cells.Count; i++)
            {
                // Only cells carrying a room in customData receive objects. Empty cells are
                // skipped here and treated as outside during pruning.
                if (cells[i].customData != null) ScatterCell(cells[i]);
            }


            // Runs up to 50 relaxation passes with no border margin, so objects are pushed only
            // off the map's outer edge.
            Resolve(m_Map, 50, 0f);


            DebugProfileTimer.StaticStart("FILTERING");
            //Filter if indistanced
            ScatterGeneratorObject[] objects = m_Map.GetAllDatas().ToArray();
            // Static objects keep whatever flag Resolve left them, but the removal loop skips them
            // anyway.
            for (int i = 0; i < objects.Length; i++)
                if (!objects[i].isStatic) objects[i].isResolved = false;
            // This is a priority contest among objects that the spatial query returns as
            // neighbours. An object loses if any neighbour is static or has a strictly higher
            // randPriority. Otherwise it knocks out the lower neighbours it meets. For example,
            // with A at 700 and B at 300, A marks B, and when B runs it finds A and stays marked.
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].isResolved == false)
                {
                    objects[i].isResolved = true;
                    List<ScatterGeneratorObject> query = m_Map.Query(objects[i]);
                    foreach (ScatterGeneratorObject item in query)
                    {
                        if (item == objects[i]) continue;
                        // With equal priorities, the object currently being processed wins and
                        // marks the other.
                        if (item.isStatic || item.randPriority > objects[i].randPriority)
                        {
                            objects[i].isResolved = false;
                            break;
                        }
                        else
                        {
                            item.isResolved = false;
                        }
                    }
                }
            }

            // Losers are removed. Each survivor is then removed if its circle leaves its own cell,
            // or if its center lies near an edge shared with an empty cell.
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].isStatic) continue;
                if (!objects[i].isResolved)
                {
                    m_Map.Remove(objects[i]);
                    continue;
                }
                {
                    bool wasDeleted = false;
                    // Samples eight points on the circle at 45-degree steps around the center.
                    for (int x = 0; x < 360; x += 45)
                    {
                        Vector2 vector = objects[i].GetPosition();
                        vector += new Vector2(0, objects[i].GetRadius()).RotateAroundY(x * Mathf.Deg2Rad);

                        int intersection = objects[i].cell.PointIntersection(vector.x, vector.y);
                        // Any negative result from PointIntersection at a sample point drops the
                        // object. The loop stops at the first such hit.
                        if (intersection < 0)
                        {
                            m_Map.Remove(objects[i]);
                            wasDeleted = true;
                            break;
                        }
                    }
                    if (!wasDeleted)
                    {
                        Vector2 vector = objects[i].GetPosition();
                        Cell cell = objects[i].cell;
                        // Only edges whose left or right site belongs to a neighbour without a
                        // room can cause removal.
                        foreach (HalfEdge edge in cell.halfEdges)
                        {
                            if (wasDeleted) break;
                            foreach (int j in cell.GetNeighborIds())
                            {
                                // Neighbour ids are used directly as indices into the cell list
                                // fetched at the start of this method.
                                if (cells[j].customData != null) continue;

                                if (cells[j].site == edge.edge.lSite || cells[j].site == edge.edge.rSite)
                                {
                                    Vector2 v = new Vector2(edge.GetStartPoint().x, edge.GetStartPoint().y);
                                    Vector2 w = new Vector2(edge.GetEndPoint().x, edge.GetEndPoint().y);

                                    // The 8-unit margin is measured from the object's center, not
                                    // from its circle.
                                    if (DistanceBetweenSegmentAndPoint(v, w, vector) < 8f)
                                    {
                                        m_Map.Remove(objects[i]);
                                        wasDeleted = true;
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            DebugProfileTimer.StaticResult();
        }



        /// <summary>
        /// Gives the shortest distance from p to segment v to w by clamping the projection
        /// parameter t to [0, 1]. For v (0,0), w (10,0) and p (5,3), t is 0.5 and the result is 3.
        /// For p (-2,0), t is -0.2 and the result is the distance to v, which is 2. A zero-length
        /// segment falls back to the point distance.
        /// </summary>
        private float DistanceBetweenSegmentAndPoint(Vector2 v, Vector2 w, Vector2 p)
        {
            float l2 = (v - w).sqrMagnitude;
            if (l2 == 0.0) return Vector2.Distance(p, v);
            float t = Vector2.Dot(p - v, w - v) / l2;
            if (t < 0.0) return Vector2.Distance(p, v);
            else if (t > 1.0) return Vector2.Distance(p, w);
            Vector2 projection = v + t * (w - v);
            return Vector2.Distance(p, projection);
        }

        /// <summary>
        /// Returns a new array snapshot, so later changes to the map do not alter it.
        /// </summary>
        public ScatterGeneratorObject[] GetAllDatas()
        {
            return m_Map.GetAllDatas().ToArray();
        }

        /// <summary>
        /// Relaxes overlaps by repeated passes. Each unresolved non-static object sums pushes away
        /// from overlapping neighbours and back inside the border. All unresolved objects then move
        /// together, and an object that moves, or is pushed by another, is checked again next pass.
        /// </summary>
        public void Resolve(SpatialHashMap<ScatterGeneratorObject> cloud, int maxIterations = 50, float borderSize = 0)
        {
            long ts_begin = TimeHelper.FullClockTimeMiliseconds();
            // The object list is fixed for the whole run. Removing and reinserting entries in the
            // map does not change it.
            ScatterGeneratorObject[] objects = cloud.GetAllDatas().ToArray();

            for (int i = 0; i < objects.Length; i++)
                objects[i].isResolved = false;
            int comparisonCounter = 0;
            for (int iteration = 0; iteration < maxIterations; iteration++)
            {
                comparisonCounter = 0;
                for (int i = 0; i < objects.Length; i++)
                {
                    ScatterGeneratorObject obj = objects[i];

                    if (!obj.isResolved)
                    {
                        obj.isResolved = true;
                        if (!obj.isStatic)
                        {
                            List<ScatterGeneratorObject> query = cloud.Query(obj);
                            for (int id = 0; id < query.Count; id++)
                            {
                                ScatterGeneratorObject other = query[id];
                                comparisonCounter++;
                                // A positive value is the overlap depth. For two radius-2 objects
                                // 3 apart, the overlap is 1.
                                var distance = other.GetRadius() + obj.GetRadius() - Vector2.Distance(other.GetPosition(), obj.GetPosition());
                                if (distance > 0)
                                {
                                    Vector2 posDelta = (obj.GetPosition() - other.GetPosition()).normalized;
                                    // Coincident centers normalise to a zero vector, so a random
                                    // direction is used to separate them.
                                    if (posDelta.magnitude < 0.01f) posDelta = UnityEngine.Random.insideUnitCircle;
                                    if (distance < 0.01f) distance = 0.1f;
                                    // Each object takes half the overlap, and the other object
                                    // gets its own half when it is processed. In the example
                                    // above, obj is pushed 0.5 away.
                                    obj.force += posDelta * (distance / 2f);
                                    // Both objects are rechecked. A static neighbour only gets its
                                    // flag reset, never a force.
                                    obj.isResolved = false;
                                    other.isResolved = false;
                                }
                            }
                            float xmin = obj.GetPosition().x - obj.GetRadius();
                            float xmax = obj.GetPosition().x + obj.GetRadius();
                            float ymin = obj.GetPosition().y - obj.GetRadius();
                            float ymax = obj.GetPosition().y + obj.GetRadius();
                            // For example, with borderSize 0, x 1 and radius 3, xmin is -2, so the
                            // object is pushed 2 units right.
                            if (xmin < borderSize)
                            {
                                obj.force += Vector2.right * (borderSize - xmin);
                                obj.isResolved = false;
                            }
                            if (xmax > cloud.width - borderSize)
                            {
                                obj.force -= Vector2.right * (xmax - (cloud.width - borderSize));
                                obj.isResolved = false;
                            }
                            if (ymin < borderSize)
                            {
                                obj.force += Vector2.up * (borderSize - ymin);
                                obj.isResolved = false;
                            }
                            if (ymax > cloud.height - borderSize)
                            {
                                obj.force -= Vector2.up * (ymax - (cloud.height - borderSize));
                                obj.isResolved = false;
                            }
                            // Counts the border correction so the pass is not mistaken for a
                            // settled one.
                            if (!obj.isResolved)
                            {
                                comparisonCounter++;
                            }
                        }
                    }
                }
                // Objects are moved only after all forces are summed, so the order within a pass
                // does not change the pushes.
                for (int i = 0; i < objects.Length; i++)
                {
                    ScatterGeneratorObject obj = objects[i];
                    if (!obj.isResolved)
                    {
                        cloud.Remove(obj);
                        obj.Move();
                        // Clamps the center, not the circle, to the map rectangle.
                        if (obj.GetPosition().x < 0) obj.SetX(0);
                        if (obj.GetPosition().y < 0) obj.SetY(0);
                        if (obj.GetPosition().x > cloud.width) obj.SetX(cloud.width);
                        if (obj.GetPosition().y > cloud.height) obj.SetY(cloud.height);
                        cloud.Insert(obj);
                    }
                }
                // Stops early only when a pass made no comparisons. That means every non-static
                // object was already resolved, or found no neighbours and stayed inside the
                // border.
                if (comparisonCounter <= 0) return;
            }
        }

        /// <summary>
        /// Drops room-prefab instances at random spots in the cell's bounding box. The count comes
        /// from the cell's area.
        /// </summary>
        private void ScatterCell(Cell cell)
        {
            Bounds bounds = cell.GetBounds();
            float cSquare = cell.GetSquare();
            WorldRoom room = (cell.customData as WorldRoom);
            // The room decides how many instances fit in the cell's area, so a larger cell gets
            // more placement attempts.
            int objCount = room.GetCountForSquare(cSquare);
            for (int i = 0; i < objCount; i++)
            {
                // The 3D bounds' x and z become the map's x and y. Spots can fall outside the cell
                // itself, and pruning in ScatterBackground handles those.
                Vector2 vectorPos = new Vector2(UnityEngine.Random.Range(bounds.min.x, bounds.max.x), UnityEngine.Random.Range(bounds.min.z, bounds.max.z));

                // A spot is rejected only if a static object is found within 0.2. Loose objects
                // there are left to Resolve.
                List<ScatterGeneratorObject> entities = m_Map.Query(vectorPos, 0.2f);

                bool isFound = true;
                foreach (ScatterGeneratorObject obj in entities)
                {
                    if (obj.isStatic)
                    {
                        isFound = false;
                        break;
                    }
                }

                if (isFound)
                {
                    WorldPrefab tempPrefab = room.GetPrefab();
                    float rotationRadians = 0f;
                    if (tempPrefab.IsGlobalRotation()) rotationRadians = UnityEngine.Random.Range(0, 360) * Mathf.Deg2Rad;


                    // Places only the prefab's direct children, as non-static entries that keep
                    // their cell for the pruning checks.
                    foreach (WorldPrefab child in tempPrefab.GetObjects())
                    {
                        ScatterGeneratorObject data = new ScatterGeneratorObject(child.GetName(), vectorPos + child.GetOffset().RotateAroundY(rotationRadians), child.GetRadius(), child.GetData(), cell, child.GetRotation() - Vector3.up * rotationRadians * Mathf.Rad2Deg);
                        m_Map.Insert(data);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the brush map from scratch, so repeated calls do not hit duplicate keys. It
        /// must run before any Draw call, because those look brushes up with the indexer and throw
        /// KeyNotFoundException for missing names.
        /// </summary>
        public void RegisterTextures(RoomDistribution roomDistribution, TerrainGenerator terrainGenerator)
        {
            m_BrushHash.Clear();
            List<Cell> cells = roomDistribution.GetCells();

            //Register room's textures
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].customData != null)
                {
                    string texture = (cells[i].customData as WorldRoom).GetTexture();
                    if (string.IsNullOrEmpty(texture) == false)
                    {
                        if (!m_BrushHash.ContainsKey(texture))
                        {
                            // The extension test is case-insensitive, but the key keeps the
                            // original spelling. Room textures only ever get a noise brush or a
                            // simple brush.
                            string mLower = texture.ToLower();

                            if (mLower.EndsWith(".bwnoise"))
                            {
                                m_BrushHash.Add(texture, new TerrainBWBrush(texture));
                            }
                            else
                            {
                                m_BrushHash.Add(texture, new TerrainSimpleBrush(texture));
                            }
                        }
                    }
                }
            }

            //Register objects textures
            ScatterGeneratorObject[] objects = m_Map.GetAllDatas().ToArray();
            for (int i = 0; i < objects.Length; i++)
            {

                // Object textures come from the prefab data table. A name seen earlier, for
                // example a room texture, keeps its first brush.
                if (objects[i].data.ContainsKey("texture"))
                {
                    string dataTexture = (string)objects[i].data["texture"];
                    if (!string.IsNullOrEmpty(dataTexture))
                    {
                        if (!m_BrushHash.ContainsKey(dataTexture))
                        {
                            string mLower = dataTexture.ToLower();
                            if (mLower.EndsWith(".bwnoise"))
                            {
                                m_BrushHash.Add(dataTexture, new TerrainBWBrush(dataTexture));
                            }
                            else if (mLower.EndsWith(".simple"))
                            {
                                m_BrushHash.Add(dataTexture, new TerrainSimpleBrush(dataTexture));
                            }
                            else if (mLower.EndsWith(".png"))
                            {
                                m_BrushHash.Add(dataTexture, new TerrainMaskBrush(dataTexture));
                            }
                            else
                            {
                                // Any name with none of the known extensions gets a
                                // detail-clearing brush.
                                m_BrushHash.Add(dataTexture, new TerrainClearDetailsBrush(dataTexture));
                            }
                        }
                    }
                }
            }

            //Register masks
            cells = roomDistribution.GetCells();
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].customData != null)
                {
                    string[] textures = (cells[i].customData as WorldRoom).GetMaskTextures();

                    // Mask textures are registered by the same extension rules as object textures.
                    foreach (string texture in textures)
                    {
                        if (string.IsNullOrEmpty(texture)) continue;
                        string mLower = texture.ToLower();
                        if (!m_BrushHash.ContainsKey(texture))
                        {
                            if (mLower.EndsWith(".bwnoise"))
                            {
                                m_BrushHash.Add(texture, new TerrainBWBrush(texture));
                            }
                            else if (mLower.EndsWith(".simple"))
                            {
                                m_BrushHash.Add(texture, new TerrainSimpleBrush(texture));
                            }
                            else if (mLower.EndsWith(".png"))
                            {
                                m_BrushHash.Add(texture, new TerrainMaskBrush(texture));
                            }
                            else
                            {
                                m_BrushHash.Add(texture, new TerrainClearDetailsBrush(texture));
                            }
                        }
                    }
                }
            }

            //Register details
            cells = roomDistribution.GetCells();
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].customData != null)
                {
                    string[] textures = (cells[i].customData as WorldRoom).GetDetailTextures();
                    string[] sets = (cells[i].customData as WorldRoom).GetDetailSets();

                    for (int j = 0; j < textures.Length; j++)
                    {
                        // The prefix keeps detail brushes apart from plain texture brushes of the
                        // same name.
                        string cTexture = ":detail:" + textures[j];
                        // Sets are read in parallel with textures, so each room needs at least as
                        // many sets as detail textures.
                        string cSet = sets[j];
                        if (string.IsNullOrEmpty(cTexture)) continue;
                        if (!m_BrushHash.ContainsKey(cTexture))
                        {
                            m_BrushHash.Add(cTexture, new TerrainMaskDetailBrush(textures[j], cSet));
                        }
                    }
                }
            }

            // Each registered brush prepares its textures on the terrain once.
            foreach (var pair in m_BrushHash)
                pair.Value.RegisterTextures(terrainGenerator.GetTerrain(), terrainGenerator);

            // The road brush is added after the registration loop, so its RegisterTextures is not
            // called here.
            m_BrushHash.Add("mainRoadTexture",
                            new TerrainRoadBrush("data/textures/rooms/tiles/sand_stone_2.png"));
        }
        /// <summary>
        /// These buffers exist only between DrawTexturesStart and DrawTexturesStop, and every Draw
        /// method edits them in place.
        /// </summary>
        private float[,,] alphaMaps;
        private List<int[,]> maps = new List<int[,]>();
        private List<Cell> cells = null;
        /// <summary>
        /// Copies the alphamaps and one detail layer per detail prototype, and caches the cell
        /// list. The returned count bounds the index passed to DrawTextures, so callers can paint
        /// one cell at a time.
        /// </summary>
        public int DrawTexturesStart(RoomDistribution roomDistribution, TerrainGenerator terrainGenerator)
        {
            alphaMaps = terrainGenerator.GetTerrain().terrainData.GetAlphamaps(0, 0,
                terrainGenerator.GetTerrain().terrainData.alphamapWidth, terrainGenerator.GetTerrain().terrainData.alphamapHeight);

            maps = new List<int[,]>();
            for (int i = 0; i < terrainGenerator.GetTerrain().terrainData.detailPrototypes.Length; i++)
            {
                maps.Add(terrainGenerator.GetTerrain().terrainData.GetDetailLayer(0, 0, terrainGenerator.GetTerrain().terrainData.detailWidth,
                    terrainGenerator.GetTerrain().terrainData.detailHeight, i));
            }

            cells = roomDistribution.GetCells();
            return cells.Count;
        }

        /// <summary>
        /// Paints cell i with its room texture. Indices come from the list cached by
        /// DrawTexturesStart, not from roomDistribution.
        /// </summary>
        public void DrawTextures(RoomDistribution roomDistribution, TerrainGenerator terrainGenerator, int i)
        {
            if (cells[i].customData != null)
            {
                string texture = (cells[i].customData as WorldRoom).GetTexture();
                if (string.IsNullOrEmpty(texture)) return;
                TerrainBrush brush = m_BrushHash[texture];
                brush.Apply(alphaMaps, maps, terrainGenerator.GetTerrain(), cells[i]);
            }
        }



        /// <summary>
        /// Tile and texture arrays are read in parallel. Each tile is placed with its corner at the
        /// room point minus the prefab radius, rounded to whole units.
        /// </summary>
        public void DrawMasks(RoomDistribution roomDistribution, TerrainGenerator terrainGenerator)
        {
            VoronoiPoint[] points = roomDistribution.GetRoomPoints();
            foreach (VoronoiPoint point in points)
            {

                string[] tiles = point.m_Room.GetMaskTiles();
                string[] textures = point.m_Room.GetMaskTextures();
                for (int i = 0; i < tiles.Length; i++)
                {
                    // For example, a point at (120.4, 80) with radius 20 puts the tile's corner at
                    // (100, 60).
                    DrawTile(tiles[i], textures[i], terrainGenerator, Mathf.RoundToInt(point.GetPosition().x - point.m_Room.GetPoint().GetRadius()), Mathf.RoundToInt(point.GetPosition().y - point.m_Room.GetPoint().GetRadius()), point.m_Room.GetPoint().GetRotationType());
                }

            }
        }

        /// <summary>
        /// Same layout as DrawMasks, but each texture is looked up under its ":detail:" key.
        /// </summary>
        public void DrawDetails(RoomDistribution roomDistribution, TerrainGenerator terrainGenerator)
        {
            VoronoiPoint[] points = roomDistribution.GetRoomPoints();
            foreach (VoronoiPoint point in points)
            {
                string[] tiles = point.m_Room.GetDetailTiles();
                string[] textures = point.m_Room.GetDetailTextures();
                for (int i = 0; i < tiles.Length; i++)
                {
                    DrawDetail(tiles[i], textures[i], terrainGenerator, Mathf.RoundToInt(point.GetPosition().x - point.m_Room.GetPoint().GetRadius()), Mathf.RoundToInt(point.GetPosition().y - point.m_Room.GetPoint().GetRadius()), point.m_Room.GetPoint().GetRotationType());
                }

            }
        }

        /// <summary>
        /// Needs at least two room points. It paints one road of radius 1 between the first two.
        /// </summary>
        public void DrawRoads(RoomDistribution roomDistribution, TerrainGenerator terrainGenerator)
        {
            Vector2 start = roomDistribution.GetRoomPoints()[0].GetPosition();
            Vector2 end = roomDistribution.GetRoomPoints()[1].GetPosition();

            m_BrushHash["mainRoadTexture"].Apply(alphaMaps, maps, terrainGenerator.GetTerrain(), start, end, 1f);
        }

        /// <summary>
        /// Rotation type 0 leaves the tile as loaded. Otherwise rotationType - 1 is cast to the
        /// extension's rotation value.
        /// </summary>
        public void DrawTile(string tile, string texture, TerrainGenerator terrainGenerator, int sx, int sy, int rotationType)
        {
            Texture2D t = TextureDatabase.LoadTexturePNG(tile);
            if (rotationType > 0)
            {
                t.Rotate((Texture2DExtensions.Rotation)(rotationType - 1));
            }

            m_BrushHash[texture].Apply(alphaMaps, maps, terrainGenerator.GetTerrain(), t, sx, sy);
            // The tile texture is created per call and destroyed once the brush has read it.
            Object.Destroy(t);
        }

        public void DrawDetail(string tile, string texture, TerrainGenerator terrainGenerator, int sx, int sy, int rotationType)
        {
            Texture2D t = TextureDatabase.LoadTexturePNG(tile);
            if (rotationType > 0)
            {
                t.Rotate((Texture2DExtensions.Rotation)(rotationType - 1));
            }
            m_BrushHash[":detail:" + texture].Apply(alphaMaps, maps, terrainGenerator.GetTerrain(), t, sx, sy);
            Object.Destroy(t);
        }



        /// <summary>
        /// Stamps a circle of the object's texture around each object whose data has both keys. The
        /// textureRadius value must be a boxed float, or the cast throws.
        /// </summary>
        public void DrawTexturesOnObjects(RoomDistribution roomDistribution, TerrainGenerator terrainGenerator)
        {
            ScatterGeneratorObject[] objects = m_Map.GetAllDatas().ToArray();
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].data.ContainsKey("texture") && objects[i].data.ContainsKey("textureRadius"))
                {
                    string dataTexture = (string)objects[i].data["texture"];
                    if (!string.IsNullOrEmpty(dataTexture))
                    {
                        float dataTextureRadius = (float)objects[i].data["textureRadius"];
                        m_BrushHash[dataTexture].Apply(alphaMaps, maps, terrainGenerator.GetTerrain(), objects[i].GetPosition().x, objects[i].GetPosition().y, dataTextureRadius);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the buffers back to the terrain and then clears them. Any later Draw call needs a
        /// new DrawTexturesStart.
        /// </summary>
        public void DrawTexturesStop(RoomDistribution roomDistribution, TerrainGenerator terrainGenerator)
        {
            terrainGenerator.GetTerrain().terrainData.SetAlphamaps(0, 0, alphaMaps);
            for (int i = 0; i < maps.Count; i++)
            {
                terrainGenerator.GetTerrain().terrainData.SetDetailLayer(0, 0, i, maps[i]);
            }


            terrainGenerator.GetTerrain().Flush();


            alphaMaps = null;
            maps = null;
            cells = null;
        }
    }


    /// <summary>
    /// Base brush whose overloads do nothing by default. Subclasses override the shapes they
    /// support: single point, cell, mask texture or segment.
    /// </summary>
    public class TerrainBrush
    {

        public virtual void RegisterTextures(Terrain terrain, TerrainGenerator generator)
        {
        }

        /// <summary>
        /// Walks one-unit steps from sx - radius up to, but not including, sx + radius. It calls
        /// the point overload for each step within radius. For sx = sy = 10 and radius 2, 16 steps
        /// are tried and 11 are painted.
        /// </summary>
        public virtual void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, float sx, float sy, float radius)
        {
            for (float x = sx - radius; x < sx + radius; x++)
            {
                for (float y = sy - radius; y < sy + radius; y++)
                {
                    if (Vector2.Distance(new Vector2(sx, sy), new Vector2(x, y)) <= radius)
                    {
                        Apply(alphaMaps, detailMaps, terrain, x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Point overload that the circle walk feeds. It does nothing unless a subclass overrides
        /// it.
        /// </summary>
        public virtual void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, float x, float y)
        {
        }

        public virtual void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Cell cell)
        {
        }


        public virtual void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Texture2D mask, int sx, int sy)
        {
        }

        public virtual void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Vector2 start, Vector2 end, float radius)
        {
        }
    }
}
