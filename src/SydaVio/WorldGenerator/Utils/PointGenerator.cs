using SydaVio.WorldGenerator.Containers;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using SydaVio.Helpers;
using SydaVio.Extensions;
using SydaVio.NewScattering;
using SydaVio.Core;
using Voronoi;

namespace SydaVio.WorldGenerator.Utils
{
    public class PointGenerator
    {

        /// <summary>
        /// Padding from the world config, added to every room radius in GenerateNormal.
        /// </summary>
        public float increase_radius
        {
            get { return GameController.instance.worldFacade.worldConfig.padding; }
        }

        int worldSize;
        int voronoiResolution;
        int borderSize;
        /// <summary>
        /// Set by each generate method and returned by GetRoomPoints; null before any of them runs.
        /// </summary>
        VoronoiPoint[] roomPoints;
        int debugTextureId = 100;
        
        public PointGenerator(int worldSize = 2000, int voronoiResolution = 100, int borderSize = 250)
        {
            this.worldSize = worldSize;
            this.voronoiResolution = voronoiResolution;
            this.borderSize = borderSize;
        }

        /// <summary>
        /// Rebuilds the graph from stored points and site positions without running the layout.
        /// roomPoints becomes the loaded points.
        /// </summary>
        public VoronoiGraph GenerateLoad(WorldRoom[] rooms, List<VoronoiPoint> points, List<Vector3> sitePoints)
        {
            SpatialHashMap<VoronoiPoint> pointCloud = new SpatialHashMap<VoronoiPoint>(worldSize, worldSize, 50);
            for (int i = 0; i < points.Count; i++)
            {
                pointCloud.Insert(points[i]);
            }

            List<Voronoi.Point> sites = new List<Voronoi.Point>();
            VoronoiPoint[] sps = points.ToArray();
            for (int x = 0; x < sitePoints.Count; x++)
            {
                sites.Add(new Voronoi.Point(sitePoints[x].x, sitePoints[x].y, sitePoints[x].z));
            }

            VoronoiGraph voroGraph = Compute(sites, worldSize, worldSize);
            var cells = voroGraph.cells;

            Dictionary<WorldRoom, int> maxRooms = new Dictionary<WorldRoom, int>();

            // Same room vote as in GenerateNormal, against the loaded points.
            for (var c = 0; c < cells.Count; c++)
            {
                maxRooms.Clear();
                foreach (var halfEdge in cells[c].halfEdges)
                {
                    var result = pointCloud.Query(new Vector2(halfEdge.GetStartPoint().x, halfEdge.GetStartPoint().y), 0.1f);
                    if (result.Count > 0)
                    {
                        if (!maxRooms.ContainsKey(result[0].m_Room))
                        {
                            maxRooms.Add(result[0].m_Room, 0);
                        }

                        maxRooms[result[0].m_Room]++;
                    }
                }

                var maxCountOfMatches = int.MinValue;
                WorldRoom bestRoom = null;

                foreach (var max in maxRooms)
                {
                    if (max.Value > maxCountOfMatches)
                    {
                        maxCountOfMatches = max.Value;
                        bestRoom = max.Key;
                    }
                }

                if (bestRoom != null)
                {
                    cells[c].customData = bestRoom;
                }
                else
                {
                    cells[c].customData = null;
                }
            }

            // Same hole fill as in GenerateNormal.
            for (int i = 0; i < cells.Count; i++)
            {
                maxRooms.Clear();
                bool isActive = true;

                if (cells[i].customData != null) continue;

                var neighbors = cells[i].GetNeighborIds();
                foreach (var neighbor in neighbors)
                {
                    if (cells[neighbor].customData == null)
                    {
                        isActive = false;
                        break;
                    }
                }

                if (isActive)
                {
                    foreach (var neighbor in neighbors)
                    {
                        if (cells[neighbor].customData != null)
                        {
                            if (!maxRooms.ContainsKey(cells[neighbor].customData as WorldRoom))
                            {
                                maxRooms.Add(cells[neighbor].customData as WorldRoom, 0);
                            }

                            maxRooms[cells[neighbor].customData as WorldRoom]++;
                        }
                    }

                    var maxCountOfMatches = int.MinValue;
                    WorldRoom bestRoom = null;

                    foreach (var max in maxRooms)
                    {
                        if (max.Value > maxCountOfMatches)
                        {
                            maxCountOfMatches = max.Value;
                            bestRoom = max.Key;
                        }
                    }

                    if (bestRoom != null)
                    {
                        cells[i].customData = bestRoom;
                    }


                }
            }


            roomPoints = pointCloud.GetAllDatas().ToArray();
            return voroGraph;
        }

        public VoronoiGraph Generate(WorldRoom[] rooms, WorldConfig.eWorldType worldType)
        {
            if (worldType == WorldConfig.eWorldType.WORLD_TYPE_NORMAL)
            {
                return GenerateNormal(rooms);
            }
            else
            {
                return GenerateNormal(rooms);
            }
        }

        /// <summary>
        /// Rooms are placed in order. Each goes within 1 of the centre or, with 50% chance, just
        /// right of the previous room at the sum of their radii, with vertical jitter up to half
        /// the previous radius.
        /// </summary>
        public VoronoiGraph GenerateDungeon(WorldRoom[] rooms)
        {

            // This stays on the instance, so every later Resolve here uses a border of 20.
            borderSize = 20;

            var pointCloud = new SpatialHashMap<VoronoiPoint>(worldSize, worldSize, 50);

            VoronoiPoint flowPoint = null;

            for (int i = 0; i < rooms.Length; i++)
            {
                WorldRoom wr = rooms[i];

                var x = worldSize/2f + UnityEngine.Random.Range(-1f,1f);
                var y = worldSize/2f + UnityEngine.Random.Range(-1f,1f);

                // 50%
                if (flowPoint != null && MathfHelper.Chance(50f))
                {
                    // right
                    x = flowPoint.GetPosition().x + flowPoint.GetRadius() + wr.GetPoint().GetRadius();
                    y = flowPoint.GetPosition().y + UnityEngine.Random.Range(-flowPoint.GetRadius()/2f, flowPoint.GetRadius()/2f);
                }

                var vr = new Vector2(x, y);
                var point = new VoronoiPoint(vr, wr.GetPoint().GetRadius(), wr);

                pointCloud.Insert(point);
                flowPoint = point;
            }

            // resolving roomPoints interctions
            Resolve(pointCloud, 10000, true, null);

            List<Voronoi.Point> sites = new List<Voronoi.Point>();
            VoronoiPoint[] points = pointCloud.GetAllDatas().ToArray();

            for (int x = voronoiResolution; x < worldSize; x += voronoiResolution)
            {
                for (int y = voronoiResolution; y < worldSize; y += voronoiResolution)
                {
                    sites.Add(new Voronoi.Point(x + UnityEngine.Random.Range(-voronoiResolution / 2f, voronoiResolution / 2f), y + UnityEngine.Random.Range(-voronoiResolution / 2f, voronoiResolution / 2f), 0.0f));
                }
            }

            if (sites.Count % 2 != 0)
            {
                sites.Add(new Voronoi.Point(0f, 0f, 0f));
            }

            VoronoiGraph voroGraph = Compute(sites, worldSize, worldSize);

            var cells = voroGraph.cells;

            Dictionary<WorldRoom, int> maxRooms = new Dictionary<WorldRoom, int>();

            // Same room vote as in GenerateNormal.
            for (var c = 0; c < cells.Count; c++)
            {
                maxRooms.Clear();

                foreach (var halfEdge in cells[c].halfEdges)
                {
                    var result = pointCloud.Query(new Vector2(halfEdge.GetStartPoint().x, halfEdge.GetStartPoint().y), 0.1f);
                    if (result.Count > 0)
                    {
                        if (!maxRooms.ContainsKey(result[0].m_Room))
                        {
                            maxRooms.Add(result[0].m_Room, 0);
                        }

                        maxRooms[result[0].m_Room]++;
                    }
                }

                var maxCountOfMatches = int.MinValue;
                WorldRoom bestRoom = null;

                foreach (var max in maxRooms)
                {
                    if (max.Value > maxCountOfMatches)
                    {
                        maxCountOfMatches = max.Value;
                        bestRoom = max.Key;
                    }
                }

                if (bestRoom != null)
                {
                    cells[c].customData = bestRoom;
                }
                else
                {
                    cells[c].customData = null;
                }
            }

            // Same hole fill as in GenerateNormal.
            for (int i = 0; i < cells.Count; i++)
            {
                maxRooms.Clear();

                bool isActive = true;


                if (cells[i].customData == null)
                {
                    var neighbors = cells[i].GetNeighborIds();
                    foreach (var neighbor in neighbors)
                    {
                        if (cells[neighbor].customData == null)
                        {
                            isActive = false;
                            break;
                        }
                    }

                    if (isActive)
                    {
                        foreach (var neighbor in neighbors)
                        {
                            if (cells[neighbor].customData != null)
                            {
                                if (!maxRooms.ContainsKey(cells[neighbor].customData as WorldRoom))
                                {
                                    maxRooms.Add(cells[neighbor].customData as WorldRoom, 0);
                                }

                                maxRooms[cells[neighbor].customData as WorldRoom]++;
                            }
                        }

                        var maxCountOfMatches = int.MinValue;
                        WorldRoom bestRoom = null;

                        foreach (var max in maxRooms)
                        {
                            if (max.Value > maxCountOfMatches)
                            {
                                maxCountOfMatches = max.Value;
                                bestRoom = max.Key;
                            }
                        }

                        if (bestRoom != null)
                        {
                            cells[i].customData = bestRoom;
                        }


                    }
                }

            }

            roomPoints = pointCloud.GetAllDatas().ToArray();

            return voroGraph;
        }

        /// <summary>
        /// Lays out rooms in stages. rooms[0] goes at the map centre, then rooms of priority below
        /// 2 go around it, and the rest are attached to existing points. Clusters are then merged,
        /// recentred and pushed inside the border before the Voronoi graph is built. rooms must
        /// hold at least one room, and every radius is enlarged by increase_radius.
        /// </summary>
        public VoronoiGraph GenerateNormal(WorldRoom[] rooms)
        {
            List<Joint> joints = new List<Joint>();

            var pointCloud = new SpatialHashMap<VoronoiPoint>(worldSize, worldSize, 50);

            // Process first room for centerize
            var centerWorldRoom = rooms[0];
            var firstPoint = new VoronoiPoint(worldSize / 2f, worldSize / 2f, centerWorldRoom.GetPoint().GetRadius() + increase_radius, centerWorldRoom);
            pointCloud.Insert(firstPoint);

            DrawDebugTexture(pointCloud, "Central");
            var results = new string[] { "left", "right", "bottom", "top" };

            // Ordering by fresh Guids gives a random permutation of the four directions, unless
            // lockRoomPositions is set.
            if (!GameController.instance.worldFacade.worldConfig.lockRoomPositions)
            {
                results = results.OrderBy(x => Guid.NewGuid()).ToArray();
            }

            // Process room with priority = 1

            for (int i = 1; i < rooms.Length && i < 5; i++)
            {
                // Only rooms 1 to 4 get a direction, one each. Later rooms keep the position type
                // they already have, and any other value takes the default branch near the centre.
                rooms[i].GetPoint().SetPositionType(results[i - 1]);
            }

            for (int i = 1; i < rooms.Length; i++)
            {
                if (rooms[i].GetPriority() < 2)
                {
                    var wr = rooms[i];
                    Vector2 vr;
                    switch (wr.GetPoint().GetPositionType())
                    {
                        case "left":
                            // The room is placed so the circles touch, using the centre's padded
                            // radius but this room's unpadded one. Once padded, the two overlap by
                            // the padding until Resolve. Example: centre 1000, radius 100, padding
                            // 10 and a room of radius 50 put "right" at x 1160.
                            vr = new Vector2(firstPoint.GetPosition().x - firstPoint.GetRadius() - wr.GetPoint().GetRadius(), firstPoint.GetPosition().y);
                            break;
                        case "right":
                            vr = new Vector2(firstPoint.GetPosition().x + firstPoint.GetRadius() + wr.GetPoint().GetRadius(), firstPoint.GetPosition().y);
                            break;
                        case "bottom":
                            vr = new Vector2(firstPoint.GetPosition().x, firstPoint.GetPosition().y + firstPoint.GetRadius() + wr.GetPoint().GetRadius());
                            break;
                        case "top":
                            vr = new Vector2(firstPoint.GetPosition().x, firstPoint.GetPosition().y - firstPoint.GetRadius() - wr.GetPoint().GetRadius());
                            break;
                        default:
                            // Up to 25 from the map centre on each axis.
                            vr = new Vector2(UnityEngine.Random.Range(worldSize / 2f - 25f, worldSize / 2f + 25f), UnityEngine.Random.Range(worldSize / 2f - 25f, worldSize / 2f + 25f));
                            break;
                    }

                    var point = new VoronoiPoint(vr, wr.GetPoint().GetRadius() + increase_radius, wr);
                    pointCloud.Insert(point);
                    joints.Add(new AttractionJoint(point, firstPoint, 5f));
                }
            }

            DrawDebugTexture(pointCloud, "FirstPriority");

            // No border check yet; Centerize and the final Resolve handle the border.
            Resolve(pointCloud, 1000, false, joints);

            DrawDebugTexture(pointCloud, "Resolved");

            // First-priority rooms are frozen so the second-priority placement and its Resolve
            // cannot move them. They are released after that Resolve.
            foreach (var point in pointCloud.GetAllDatas())
            {
                point.isStatic = true;
            }

            var allPoints = new List<VoronoiPoint>(pointCloud.GetAllDatas().ToArray());
            for (int i = 1; i < rooms.Length; i++)
            {
                if (rooms[i].GetPriority() > 1)
                {
                    var wr = rooms[i];
                    // The default anchor is a random placed point. Second-priority points placed
                    // earlier in this loop can be picked, since they are added to allPoints.
                    var randomPoint = allPoints[UnityEngine.Random.Range(0, allPoints.Count)];

                    if (wr.roomNode != null)
                    {
                        if (!string.IsNullOrEmpty(wr.roomNode.GetStringAttribute("attach", "")))
                        {
                            // find attached object
                            string attachedTo = wr.roomNode.GetStringAttribute("attach", "");
                            // attach names a room, and the first point whose room has that name
                            // becomes the anchor. "none" means no anchor, and an unknown name
                            // keeps the random anchor.
                            for (int p = 0; p < allPoints.Count; p++)
                            {
                                if (attachedTo == allPoints[p].m_Room.GetName())
                                {
                                    randomPoint = allPoints[p];
                                    break;
                                }
                            }

                            if (attachedTo == "none")
                            {
                                randomPoint = null;
                            }
                        }
                    }

                    // don't use secondary points
                    if (randomPoint != null && !randomPoint.isNeedCombined)
                    {
                        randomPoint = allPoints[0];
                    }

                    Vector2 dir = UnityEngine.Random.insideUnitCircle;
                    Vector2 randomPosition;

                    if (randomPoint != null)
                    {
                        // The room starts about one unit from its anchor toward allPoints[0], plus
                        // up to 0.45 jitter per axis, so it overlaps the anchor until Resolve.
                        // When the anchor is allPoints[0] itself the direction is zero, and
                        // Unity's Normalize leaves it zero.
                        dir = allPoints[0].GetPosition() - randomPoint.GetPosition();
                        dir.Normalize();
                        randomPosition = new Vector2(randomPoint.GetPosition().x, randomPoint.GetPosition().y) + dir.normalized + new Vector2(UnityEngine.Random.Range(-0.45f, 0.45f), UnityEngine.Random.Range(-0.45f, 0.45f));
                    }
                    else
                    {
                        // Without an anchor the room starts in the far corner, one radius in from
                        // both edges. Its isNeedCombined flag is cleared, so later rooms that pick
                        // it as an anchor switch to allPoints[0].
                        randomPosition = new Vector2(worldSize - wr.GetPoint().GetRadius(), worldSize - wr.GetPoint().GetRadius());
                    }

                    var point = new VoronoiPoint(randomPosition, wr.GetPoint().GetRadius() + increase_radius, wr);
                    pointCloud.Insert(point);

                    if (randomPoint != null)
                    {
                        joints.Add(new AttractionJoint(point, randomPoint, 5f));
                    }
                    else
                    {
                        point.isNeedCombined = false;
                    }
                    allPoints.Add(point);
                }
            }

            // Adds a repulsion joint of strength 100 + voronoiResolution for every pair not
            // already joined. Both orders are checked, so each unordered pair gets at most one
            // joint. The cost is quadratic in points times the joint count.
            for (int p1 = 0; p1 < allPoints.Count; p1++)
            {
                for (int p2 = 0; p2 < allPoints.Count; p2++)
                {
                    if (p2 != p1)
                    {
                        var exist = false;
                        for (int i = 0; i < joints.Count; i++)
                        {
                            if (joints[i] is AttractionJoint)
                            {
                                if ((joints[i].p1 == allPoints[p1]
                                && joints[i].p2 == allPoints[p2]) || (joints[i].p2 == allPoints[p1]
                                && joints[i].p1 == allPoints[p2]))
                                {
                                    exist = true;
                                    break;
                                }
                            }
                        }

                        var repExist = false;
                        for (int i = 0; i < joints.Count; i++)
                        {
                            if (joints[i] is RepulsionJoint)
                            {
                                if ((joints[i].p1 == allPoints[p1]
                                && joints[i].p2 == allPoints[p2]) || (joints[i].p2 == allPoints[p1]
                                && joints[i].p1 == allPoints[p2]))
                                {
                                    repExist = true;
                                    break;
                                }
                            }
                        }

                        if (!exist && !repExist)
                        {
                            joints.Add(new RepulsionJoint(allPoints[p1], allPoints[p2], 100 + voronoiResolution));
                        }
                    }
                }
            }

            DrawDebugTexture(pointCloud, "SecondPriority");

            Resolve(pointCloud, 1000, false, joints);

            DrawDebugTexture(pointCloud, "Resolved");

            // Released so the following resolves move all rooms together.
            foreach (var point in pointCloud.GetAllDatas())
            {
                point.isStatic = false;
            }

            Resolve(pointCloud, 1000, false, joints);

            List<VoronoiPoint> points = pointCloud.GetAllDatas().ToList();

            // Repeats until CombineChains reports a single cluster. Each call moves one cluster
            // one step, and returning true is the only exit.
            while (!CombineChains(pointCloud, points))
            {

            }

            // Points placed without an anchor get 10 extra joint iterations. Each iteration moves
            // only the joints touching that point, but moves every point.
            foreach (VoronoiPoint p in points)
            {
                if (!p.isNeedCombined)
                {
                    ResolveJointsForPoint(p, pointCloud, joints, 10);
                }
            }

            DrawDebugTexture(pointCloud, "CombiningChains");

            // No joints from here on, so only overlap separates rooms.
            Resolve(pointCloud, 1000, false, null);

            DrawDebugTexture(pointCloud, "Resolved");

            Centerize(pointCloud);

            DrawDebugTexture(pointCloud, "Centerize");

            // Only this last pass enforces borderSize, with up to 10000 iterations.
            Resolve(pointCloud, 10000, true, null);

            DrawDebugTexture(pointCloud, "Resolved");

            List<Voronoi.Point> sites = new List<Voronoi.Point>();
            VoronoiPoint[] pointOfRooms = pointCloud.GetAllDatas().ToArray();

            // Jittered grid: one site per voronoiResolution step, excluding 0 and worldSize, each
            // moved up to half a step. Example: worldSize 2000 and resolution 100 give 19 × 19 =
            // 361 sites.
            for (int x = voronoiResolution; x < worldSize; x += voronoiResolution)
            {
                for (int y = voronoiResolution; y < worldSize; y += voronoiResolution)
                {
                    sites.Add(new Voronoi.Point(x + UnityEngine.Random.Range(-voronoiResolution / 2f, voronoiResolution / 2f), y + UnityEngine.Random.Range(-voronoiResolution / 2f, voronoiResolution / 2f), 0.0f));
                }
            }

            // An odd count gets one extra site at the origin, so Compute always receives an even
            // count: 361 becomes 362.
            if (sites.Count % 2 != 0)
            {
                sites.Add(new Voronoi.Point(0f, 0f, 0f));
            }

            VoronoiGraph voroGraph = Compute(sites, worldSize, worldSize);

            var cells = voroGraph.cells;

            Dictionary<WorldRoom, int> maxRooms = new Dictionary<WorldRoom, int>();

            // Labels each Voronoi cell with a room. Each half-edge start vertex is looked up in
            // the room cloud within 0.1, and only the first point returned gives its room a vote.
            // The room with the most votes wins, and a cell with no votes gets null. Because the
            // comparison is strict, ties keep whichever room the dictionary enumerates first.
            for (var c = 0; c < cells.Count; c++)
            {
                maxRooms.Clear();

                foreach (var halfEdge in cells[c].halfEdges)
                {
                    var result = pointCloud.Query(new Vector2(halfEdge.GetStartPoint().x, halfEdge.GetStartPoint().y), 0.1f);
                    if (result.Count > 0)
                    {
                        if (!maxRooms.ContainsKey(result[0].m_Room))
                        {
                            maxRooms.Add(result[0].m_Room, 0);
                        }

                        maxRooms[result[0].m_Room]++;
                    }
                }

                var maxCountOfMatches = int.MinValue;
                WorldRoom bestRoom = null;

                foreach (var max in maxRooms)
                {
                    if (max.Value > maxCountOfMatches)
                    {
                        maxCountOfMatches = max.Value;
                        bestRoom = max.Key;
                    }
                }

                if (bestRoom != null)
                {
                    cells[c].customData = bestRoom;
                }
                else
                {
                    cells[c].customData = null;
                }
            }

            // Fills holes: a null cell whose neighbours all have a room takes the room most of
            // them share. Cells filled here count as labelled for later cells in the same pass. A
            // cell with no neighbours stays null.
            for (int i = 0; i < cells.Count; i++)
            {
                maxRooms.Clear();

                bool isActive = true;

                if (cells[i].customData == null)
                {
                    var neighbors = cells[i].GetNeighborIds();
                    foreach (var neighbor in neighbors)
                    {
                        if (cells[neighbor].customData == null)
                        {
                            isActive = false;
                            break;
                        }
                    }

                    if (isActive)
                    {
                        foreach (var neighbor in neighbors)
                        {
                            if (cells[neighbor].customData != null)
                            {
                                if (!maxRooms.ContainsKey(cells[neighbor].customData as WorldRoom))
                                {
                                    maxRooms.Add(cells[neighbor].customData as WorldRoom, 0);
                                }

                                maxRooms[cells[neighbor].customData as WorldRoom]++;
                            }
                        }

                        var maxCountOfMatches = int.MinValue;
                        WorldRoom bestRoom = null;

                        foreach (var max in maxRooms)
                        {
                            if (max.Value > maxCountOfMatches)
                            {
                                maxCountOfMatches = max.Value;
                                bestRoom = max.Key;
                            }
                        }

                        if (bestRoom != null)
                        {
                            cells[i].customData = bestRoom;
                        }


                    }
                }
            }

            // Positions are rounded only after the cells are labelled, so labelling used unrounded
            // positions.
            roomPoints = pointCloud.GetAllDatas().ToArray();
            foreach (var roomPoint in roomPoints)
            {
                roomPoint.SetX(Mathf.RoundToInt(roomPoint.GetPosition().x));
                roomPoint.SetY(Mathf.RoundToInt(roomPoint.GetPosition().y));
            }
            return voroGraph;
        }

        private void ResolveJointsForPoint(VoronoiPoint point, SpatialHashMap<VoronoiPoint> pointCloud, List<Joint> joints, int iterations = 10)
        {
            VoronoiPoint[] points = pointCloud.GetAllDatas().ToArray();
            // needed loop for fixing joints;
            for (int it = 0; it < iterations; it++)
            {
                for (int i = 0; i < joints.Count; i++)
                {
                    if (joints[i].p1 == point || joints[i].p2 == point)
                    {
                        joints[i].Move();
                    }
                }

                for (int i = 0; i < points.Length; i++)
                {
                    pointCloud.Remove(points[i]);
                    points[i].Move();
                    pointCloud.Insert(points[i]);
                }
            }
        }

        private void ResolveJoints(SpatialHashMap<VoronoiPoint> pointCloud, List<Joint> joints, int iterations = 10)
        {
            VoronoiPoint[] points = pointCloud.GetAllDatas().ToArray();
            // needed loop for fixing joints;
            for (int it = 0; it < iterations; it++)
            {
                for (int i = 0; i < joints.Count; i++)
                {
                    joints[i].Move();
                }

                for (int i = 0; i < points.Length; i++)
                {
                    pointCloud.Remove(points[i]);
                    points[i].Move();
                    pointCloud.Insert(points[i]);
                }
            }
        }

        /// <summary>
        /// Shifts every point by one vector so the box around all circles is centred on the map.
        /// Example: a box spanning x 100..700 in a 2000 world moves everything 600 to the right.
        /// top holds the largest y and bottom the smallest; the midpoint comes out the same. With
        /// no points nothing moves.
        /// </summary>
        private void Centerize(SpatialHashMap<VoronoiPoint> pointCloud)
        {
            float left = float.MaxValue;
            float right = float.MinValue;
            float top = float.MinValue;
            float bottom = float.MaxValue;

            VoronoiPoint[] points = pointCloud.GetAllDatas().ToArray();

            for (int i = 0; i < points.Length; i++)
            {
                EncapsulateBounds(points[i], ref left, ref right, ref top, ref bottom);
            }

            Vector2 center = new Vector2(left + (right - left) / 2f, top + (bottom - top) / 2f);
            Vector2 mapCenter = new Vector2(worldSize / 2f, worldSize / 2f);
            Vector2 centerDirection = mapCenter - center;

            for (int i = 0; i < points.Length; i++)
            {
                pointCloud.Remove(points[i]);
                Vector2 newPosition = points[i].GetPosition();
                newPosition = newPosition + centerDirection;
                points[i].SetX(newPosition.x);
                points[i].SetY(newPosition.y);
                pointCloud.Insert(points[i]);
            }
        }

        private void EncapsulateBounds(VoronoiPoint point, ref float left, ref float right, ref float top, ref float bottom)
        {
            // Each circle is bounded by its square, centre ± radius on both axes.
            Vector2 min = point.GetPosition() - Vector2.one * point.GetRadius();
            Vector2 max = point.GetPosition() + Vector2.one * point.GetRadius();

            if (left > min.x) left = min.x;
            if (right < max.x) right = max.x;
            if (top < max.y) top = max.y;
            if (bottom > min.y) bottom = min.y;
        }

        public VoronoiPoint[] GetRoomPoints()
        {
            return roomPoints;
        }

        /// <summary>
        /// Splits the points into clusters, each grown by CombineChain. It then moves the whole
        /// first cluster toward the nearest point of any other cluster by the gap between their
        /// circles. Returns true when at most one cluster is left, and false after a move.
        /// </summary>
        public bool CombineChains(SpatialHashMap<VoronoiPoint> pointCloud, List<VoronoiPoint> allPoints)
        {
            List<List<VoronoiPoint>> points = new List<List<VoronoiPoint>>();
            for (int i = 0;i < allPoints.Count;i++)
            {
                bool combined = false;
                foreach (var list in points)
                {
                    if (list.IndexOf(allPoints[i]) > -1)
                    {
                        // is in chains
                        combined = true;
                        break;
                    }
                }
            
                if (!combined)
                {
                    List<VoronoiPoint> chain = new List<VoronoiPoint>();
                    CombineChain(pointCloud, allPoints, allPoints[i], chain);
                    points.Add(chain);
                }
            }
            
            // One cluster means everything is already joined. An empty list gives none and also
            // returns true.
            if (points.Count < 2) return true;

            // find min 
            List<VoronoiPoint> minArray = points[0];
            float minDistance = float.MaxValue;
            VoronoiPoint min = null;
            VoronoiPoint max = null;
            for (int i = 1;i < points.Count;i++)
            {
                for (int ii = 0; ii < minArray.Count; ii++)
                {
                    VoronoiPoint cur = minArray[ii];
                    foreach (VoronoiPoint d2 in points[i])
                    {
                        var dist = UnityEngine.Vector2.Distance(cur.GetPosition(), d2.GetPosition()) - (cur.GetRadius() + d2.GetRadius());
                        if (dist < minDistance )
                        {
                            minDistance = dist;
                            max = d2;
                            min = cur;
                        }
                    }
                }
            }

            
            if (max == null) return true;

            // distance is the gap between the two circles. Example: centres 100 apart with radii
            // 30 and 40 give 30, so each point of the first cluster gets a force of 30 toward max.
            var dir = max.GetPosition() - min.GetPosition();
            var distance = dir.magnitude - (max.GetRadius() + min.GetRadius());

            foreach (VoronoiPoint p in minArray)
            {
                // Every point of the cluster gets the same force. Positions are clamped to the
                // hash bounds as in Resolve.
                p.force = dir.normalized * distance;               
                pointCloud.Remove(p); 
                p.Move();
                if (p.GetPosition().x < 0) p.SetX(0f);
                if (p.GetPosition().y < 0) p.SetY(0f);
                if (p.GetPosition().x > pointCloud.width) p.SetX(pointCloud.width);
                if (p.GetPosition().y > pointCloud.height) p.SetY(pointCloud.height);

                pointCloud.Insert(p);
            }   
            return false;
        }

        /// <summary>
        /// Depth-first fill: adds chainStart, then recurses into every point found within its
        /// radius plus 20 that is not yet in result. Recursion depth can reach the cluster size.
        /// </summary>
        public void CombineChain(SpatialHashMap<VoronoiPoint> cloud, List<VoronoiPoint> allPoints, VoronoiPoint chainStart, List<VoronoiPoint> result)
        {
            result.Add(chainStart);

            var cloudPoints = cloud.Query(chainStart.GetPosition(), chainStart.GetRadius() + 20f);

            foreach (var p in cloudPoints)
            {
                if (result.IndexOf(p) < 0)
                {
                    CombineChain(cloud, allPoints, p, result);
                }
            }
        }

        /// <summary>
        /// Pushes overlapping circles apart until no moving point overlaps a neighbour or, with
        /// checkBorder, crosses the border band. Returns the count left on the last pass: 0 means
        /// settled.
        /// </summary>
        public int Resolve(SpatialHashMap<VoronoiPoint> cloud, int maxIterations = 10000, bool checkBorder = true, List<Joint> joints = null)
        {
            long before = TimeHelper.FullClockTimeMiliseconds();

            VoronoiPoint[] points = cloud.GetAllDatas().ToArray();
            // Every point starts unresolved, so each one is checked at least once. A static point
            // is marked resolved and never moves, but it stays in the cloud and still pushes its
            // neighbours.
            for (int i = 0; i < points.Length; i++) points[i].isResolved = false;

            var iterationsCount = 0;

            for (int iterations = 0; iterations < maxIterations; iterations++)
            {
                // Reset each pass. It counts neighbours examined plus points left unresolved, so
                // it reaches 0 only on a pass where no unresolved moving point had any neighbour.
                // That is normally the pass after everything has settled.
                iterationsCount = 0;
                for (int i = 0; i < points.Length; i++)
                {
                    VoronoiPoint resolve = points[i];
                    if (!resolve.isResolved)
                    {
                        resolve.isResolved = true;

                        if (!resolve.isStatic)
                        {

                            // Check overlapping
                            var neigbours = cloud.Query(resolve);
                            for (int p = 0; p < neigbours.Count; p++)
                            {
                                VoronoiPoint point = neigbours[p];
                                iterationsCount++;
                                // Overlap is the sum of the radii minus the distance between
                                // centres. Example: radii 30 and 20 at distance 40 give 10, and
                                // this point is pushed 5 away. The other point gets its own half
                                // when its turn comes, because both are marked unresolved.
                                var overlap = point.GetRadius() + resolve.GetRadius() - Vector2.Distance(point.GetPosition(), resolve.GetPosition());
                                if (overlap > 0)
                                {
                                    // Direction
                                    Vector2 direction = (resolve.GetPosition() - point.GetPosition()).normalized;
                                    // Coincident centres give a zero direction, so a random one
                                    // breaks the tie.
                                    if (direction.magnitude < 0.01f) direction = UnityEngine.Random.insideUnitCircle;
                                    // A tiny overlap is raised to 0.1, so each push moves the
                                    // point at least 0.05.
                                    if (overlap < 0.01f) overlap = 0.1f;
                                    resolve.force = resolve.force + direction * (overlap / 2f);

                                    resolve.isResolved = false;
                                    point.isResolved = false;
                                }
                            }

                            // Check borders
                            if (checkBorder)
                            {
                                float xmin = resolve.GetPosition().x - resolve.GetRadius();
                                float xmax = resolve.GetPosition().x + resolve.GetRadius();
                                float ymin = resolve.GetPosition().y - resolve.GetRadius();
                                float ymax = resolve.GetPosition().y + resolve.GetRadius();

                                // Each side pushes inward by exactly the excess over the band.
                                // Example: borderSize 250, centre x 260 and radius 30 give xmin
                                // 230 and a push of 20 to the right. The band uses the field
                                // value, which GenerateDungeon lowers to 20.
                                if (xmin < borderSize)
                                {
                                    resolve.force = resolve.force + Vector2.right * (borderSize - xmin);
                                    resolve.isResolved = false;
                                }

                                if (xmax > cloud.width - borderSize)
                                {
                                    resolve.force = resolve.force - Vector2.right * (xmax - (cloud.width - borderSize));
                                    resolve.isResolved = false;
                                }

                                if (ymin < borderSize)
                                {
                                    resolve.force = resolve.force + Vector2.up * (borderSize - ymin);
                                    resolve.isResolved = false;
                                }

                                if (ymax > cloud.height - borderSize)
                                {
                                    resolve.force = resolve.force - Vector2.up * (ymax - (cloud.height - borderSize));
                                    resolve.isResolved = false;
                                }
                            }

                            if (!resolve.isResolved)
                            {
                                iterationsCount++;
                            }
                        }
                    }
                }

                // Joints get one Move per pass, after all overlap forces are gathered and before
                // any point moves.
                if (joints != null)
                {
                    foreach (var joint in joints)
                    {
                        joint.Move();
                    }
                }

                // replacing when resolved.
                for (int i = 0; i < points.Length; i++)
                {
                    // Only points still unresolved move. Each one is removed from the hash before
                    // Move and reinserted after, since its bucket depends on its position. The
                    // clamp keeps it within 0..width and 0..height.
                    VoronoiPoint resolve = points[i];
                    if (!resolve.isResolved)
                    {
                        // Resolving
                        cloud.Remove(resolve);

                        resolve.Move();

                        if (resolve.GetPosition().x < 0) resolve.SetX(0f);
                        if (resolve.GetPosition().y < 0) resolve.SetY(0f);
                        if (resolve.GetPosition().x > cloud.width) resolve.SetX(cloud.width);
                        if (resolve.GetPosition().y > cloud.height) resolve.SetY(cloud.height);

                        cloud.Insert(resolve);
                    }
                }

                if (iterationsCount <= 0)
                {
                    break;
                }
            }

            // A nonzero count here means maxIterations ran out before the rooms settled. The
            // layout is still used.
            if (iterationsCount > 0)
            {
                Debug.LogWarning("Unbalansed count in rooms: " + iterationsCount);
            }

            return iterationsCount;
        }

        /// <summary>
        /// Bounds run from zero to width + 1 and height + 1 on x and z, with y at 0. Example:
        /// worldSize 2000 gives max (2001, 0, 2001).
        /// </summary>
        private Voronoi.VoronoiGraph Compute(List<Voronoi.Point> sites, int width, int height)
        {
            Bounds bounds = new Bounds();
            bounds.min = Vector3.zero;
            bounds.max = new Vector3(width + 1, 0f, height + 1);

            FortuneVoronoi m_FortuneVoronoi = new FortuneVoronoi();

            return m_FortuneVoronoi.Compute(sites, bounds);
        }

        /// <summary>
        /// Polygon centroid: the sum of (p1 + p2) times the cross term, divided by 6 × the signed
        /// area. Example: the square (0,0),(2,0),(2,2),(0,2) has area 4 and centroid (1,1). Both
        /// sums share the winding, so the sign cancels. A zero-area cell divides by zero.
        /// </summary>
        private Voronoi.Point CellCentroid(Voronoi.Cell cell)
        {
            float x = 0f;
            float y = 0f;
            int i;
            Voronoi.Point p1, p2;
            float f;
            for (i = cell.halfEdges.Count - 1; i >= 0; i--)
            {
                Voronoi.HalfEdge hedge = cell.halfEdges[i];
                p1 = hedge.GetStartPoint();
                p2 = hedge.GetEndPoint();

                f = p1.x * p2.y - p2.x * p1.y;

                x += (p1.x + p2.x) * f;
                y += (p1.y + p2.y) * f;
            }
            f = CellArea(cell) * 6f;
            return new Voronoi.Point(x / f, y / f, 0f);
        }

        /// <summary>
        /// Shoelace formula; the sign follows the half-edge winding.
        /// </summary>
        private float CellArea(Voronoi.Cell cell)
        {
            float area = 0f;
            Voronoi.Point p1, p2;
            for (int i = cell.halfEdges.Count - 1; i >= 0; i--)
            {
                Voronoi.HalfEdge hedge = cell.halfEdges[i];
                p1 = hedge.GetStartPoint();
                p2 = hedge.GetEndPoint();

                area += p1.x * p2.y;
                area -= p1.y * p2.x;
            }
            area /= 2f;
            return area;
        }

        /// <summary>
        /// Each iteration rebuilds the graph from moved sites. p is 0.1 divided by the cell count,
        /// e.g. 0.00025 for 400 cells. A roll below p drops the cell, a roll above 1 − p adds an
        /// extra site, and otherwise the site moves toward its centroid.
        /// </summary>
        private Voronoi.VoronoiGraph RelaxSites(Voronoi.VoronoiGraph graph, int iterations, int width, int height)
        {
            for (int j = 0; j < iterations; j++)
            {
                List<Voronoi.Point> voroPoints = new List<Voronoi.Point>();

                float dist = 0f;
                float p = 1f / graph.cells.Count * 0.1f;

                Voronoi.Point c;

                for (int i = graph.cells.Count - 1; i >= 0; i--)
                {
                    Voronoi.Cell cell = graph.cells[i];

                    float rn = UnityEngine.Random.value;

                    if (rn >= p)
                    {
                        c = CellCentroid(cell);

                        dist = Distance(c, cell.site);
                        // A centroid more than 2 from its site is moved only halfway.
                        if (dist > 2f)
                        {
                            c.x = ((c.x + cell.site.x) / 2f);
                            c.y = ((c.y + cell.site.y) / 2f);
                        }

                        // Example: site (0,0) and centroid (6,8) give dist 10, so c becomes (3,4)
                        // and the extra site (3.6, 4.8), one unit further out. A centroid on the
                        // site gives dist 0 and a division by zero.
                        if (rn > 1f - p)
                        {
                            dist = dist / 2f;
                            voroPoints.Add(new Voronoi.Point(c.x + (c.x - cell.site.x) / dist, c.y + (c.y - cell.site.y) / dist, 0f));
                        }
                        voroPoints.Add(c);
                    }
                }

                graph = Compute(voroPoints, width, height);
            }

            return graph;
        }

        private float Distance(Voronoi.Point a, Voronoi.Point b)
        {
            float dx = a.x - b.x;
            float dy = a.y - b.y;
            return Mathf.Sqrt((dx * dx) + (dy * dy));
        }

        public void DrawDebugTexture(SpatialHashMap<VoronoiPoint> pointCloud, string postfix)
        {
        }

        /// <summary>
        /// A red marker at the centre and blue markers every 5 degrees around the radius, 72 in
        /// all.
        /// </summary>
        public void DrawDebugPoint(VoronoiPoint p, Texture2D texture)
        {
            DrawDebugQuad(Mathf.FloorToInt(p.GetPosition().x), Mathf.FloorToInt(p.GetPosition().y), 4, Color.red, texture);
            Vector2 v = Vector2.right * p.GetRadius();
            for (int i = 0; i < 360; i += 5)
            {
                Vector2 b = v.RotateAroundY(i * Mathf.Deg2Rad);
                DrawDebugQuad(Mathf.FloorToInt(p.GetPosition().x + b.x), Mathf.FloorToInt(p.GetPosition().y + b.y), 4, Color.blue, texture);
            }
        }

        /// <summary>
        /// Fills a square of side 2 × radius + 1, e.g. 9 pixels for radius 4.
        /// </summary>
        public void DrawDebugQuad(int x, int y, int radius, Color c, Texture2D texture)
        {
            for (int qx = x - radius; qx <= x + radius; qx++)
            {
                for (int qy = y - radius; qy <= y + radius; qy++)
                {
                    texture.SetPixel(qx, qy, c);
                }
            }
        }

    }
}
