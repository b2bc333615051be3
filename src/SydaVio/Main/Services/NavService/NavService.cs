/*
 * Finds routes over a graph of ArrowNavPoints taken from the world facade at service start.
 * GetOptimumWayFast snaps both ends to their nearest points and floods costs outward from the
 * start with MarkPoints. BuildPath then walks from the end through ever lower costs, and the list
 * is reversed. Costs live in each point's shared data field and are overwritten by every uncached
 * query, while finished paths are cached by the pair of point ids.
 */
using SydaVio.Main.Services.NavService.Data;
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Main.Services.NavService
{
    using SydaVio.Core;
    using SydaVio.Services;

    public class NavService : BaseService
    {
        private Dictionary<string, List<Vector2>> _cache = new Dictionary<string, List<Vector2>>();

        public Dictionary<string, ArrowNavPoint> navigationPoints = new Dictionary<string, ArrowNavPoint>();
        public bool started;

        public override void OnServiceStart()
        {
            base.OnServiceStart();

            foreach (var poiTagsPointDictEntry in GameController.instance.worldFacade.arrowNavPoints)
            {
                for (int i = 0; i < poiTagsPointDictEntry.Value.Length; i++)
                {
                    navigationPoints.Add(poiTagsPointDictEntry.Value[i].GetId(), poiTagsPointDictEntry.Value[i]);
                }
            }
            started = true;
        }

        /// <summary>
        /// One pass finds the point nearest to each position. Ties keep the first point found, and
        /// an empty graph leaves both ids null.
        /// </summary>
        private void GetNearestPoints(Vector2 position1, Vector2 position2, out string id1, out string id2)
        {
            float num1 = float.MaxValue;
            float num2 = float.MaxValue;
            string tag1 = null;
            string tag2 = null;
            foreach (var navPoint in navigationPoints)
            {
                var dist1 = Vector2.Distance(position1, navPoint.Value.GetPosition());
                var dist2 = Vector2.Distance(position2, navPoint.Value.GetPosition());
                if (dist1 < num1)
                {
                    tag1 = navPoint.Value.GetId();
                    num1 = dist1;
                }
                if (dist2 < num2)
                {
                    tag2 = navPoint.Value.GetId();
                    num2 = dist2;
                }
            }
            id1 = tag1;
            id2 = tag2;
        }

        /// <summary>
        /// Relaxes costs depth first: a neighbour's cost becomes p.data plus the rounded distance
        /// when that is lower, and the neighbour is then expanded again. Example: p.data 0 and a
        /// neighbour 3.6 away at cost int.MaxValue gives that neighbour 4. Neighbour ids not in the
        /// graph are skipped.
        /// </summary>
        public void MarkPoints(ArrowNavPoint p)
        {
            foreach (var tag in p.idArray)
            {
                if (navigationPoints.ContainsKey(tag))
                {
                    var tempData =
                        Mathf.RoundToInt(Vector2.Distance(p.GetPosition(), navigationPoints[tag].GetPosition()) +
                                         p.data);
                    if (navigationPoints[tag].data > tempData)
                    {
                        navigationPoints[tag].data = tempData;
                        MarkPoints(navigationPoints[tag]);
                    }
                }
            }
        }

        /// <summary>
        /// Appends p and steps to the cheapest known neighbour until it reaches the start, whose
        /// cost is 0. Example: an end with cost 9 and neighbours at 4 and 7 steps to the 4, then to
        /// the 0 and stops, giving end, middle, start. Past 200 points it logs an error and stops.
        /// </summary>
        public void BuildPath(ArrowNavPoint p, List<Vector2> points)
        {
            points.Add(p.GetPosition());
            if (points.Count > 200)
            {
                Debug.LogError("Point path stack overflow");
            }
            else
            {
                if (p.data == 0) return;

                ArrowNavPoint arrowNavPoint = null;
                int num1 = int.MaxValue;
                foreach (var tag in p.idArray)
                {
                    if (navigationPoints.ContainsKey(tag) && (navigationPoints[tag].data < num1))
                    {
                        arrowNavPoint = navigationPoints[tag];
                        num1 = arrowNavPoint.data;
                    }
                }
                if (arrowNavPoint != null)
                {
                    BuildPath(arrowNavPoint, points);
                }
            }
        }

        public List<Vector2> GetOptimumWayFast(Vector2 from, Vector2 to)
        {
            string poiTag;
            string poiTag1;
            this.GetNearestPoints(from, to, out poiTag, out poiTag1);
            // Both ids are null only when the graph is empty, and the route is then just the
            // target.
            if (poiTag == null || poiTag1 == null)
            {
                return new List<Vector2>()
                {
                    to
                };
            }
            if (!this.navigationPoints.ContainsKey(poiTag) || !this.navigationPoints.ContainsKey(poiTag1))
                return null;
            if (this._cache.ContainsKey(poiTag + poiTag1))
            {
                return this._cache[poiTag + poiTag1];
            }
            // Every cost is reset before flooding, since data keeps the values from the previous
            // query.
            foreach (var navPoint in this.navigationPoints)
                navPoint.Value.data = int.MaxValue;
            this.navigationPoints[poiTag].data = 0;
            this.MarkPoints(this.navigationPoints[poiTag]);
            // An end point the flood never reached gets a one-point route, and that route is not
            // cached.
            if (this.navigationPoints[poiTag1].data == int.MaxValue)
            {
                var vector2List2 = new List<Vector2>();
                vector2List2.Add(this.navigationPoints[poiTag1].GetPosition());
                return vector2List2;
            }
            var vector2List = new List<Vector2>();
            // The path runs from the start nav point to the end nav point, not from from to to.
            // The cached list object itself is returned to later callers.
            BuildPath(this.navigationPoints[poiTag1], vector2List);
            vector2List.Reverse();
            this._cache.Add(poiTag + poiTag1, vector2List);
            return vector2List;
        }
    }
}
