/*
 * Wraps a quad tree of IQuadObjects for spatial lookups on the ground plane, and GetFreePlace uses
 * it to find an unoccupied spot near a position. The static instance field points to the most
 * recently constructed tree.
 */
using System.Collections.Generic;
using System.Linq;
using CSharpQuadTree;
using UnityEngine;
using SydaVio.Extensions;

namespace SydaVio.Main.Services
{
    public class WorldTree
    {
        public static WorldTree instance = null;
        private QuadTree<IQuadObject> qTree;

        public WorldTree(Rect rootRect)
        {
            qTree = new QuadTree<IQuadObject>(new Size(2, 2), 10);
            instance = this;
        }

        public void Add(IQuadObject item)
        {
            qTree.Insert(item);
        }

        public void Remove(IQuadObject item)
        {
            qTree.Remove(item);
        }

        public List<IQuadObject> Query(Rect rect)
        {
            return qTree.Query(rect);
        }

        /// <summary>
        /// Maps world x and z to Rect x and y as a square with side 2 * radius. For example,
        /// position (10, 0, 4) with radius 1 gives Rect(9, 3, 2, 2).
        /// </summary>
        private Rect GetRectFromVector(Vector3 position, float radius)
        {
            return new Rect(position.x - radius, position.z - radius, radius * 2, radius * 2);
        }

        public Vector3 GetFreePlace(Vector3 position, float radius, float maxDistance = 5f, int tryCount = 10)
        {
            var items = qTree.Query(GetRectFromVector(position, radius));

            if (!items.Any())
            {
                return position;
            }

            var resultPosition = Vector3.zero;

            // Tries up to tryCount random offsets from position. If all of them are occupied, or
            // tryCount is 0, the original occupied position is returned.
            for (int i = 0; i < tryCount; i++)
            {
                resultPosition = Vector3.zero;
                resultPosition.Randomize(maxDistance*2, 0, maxDistance*2);

                items = qTree.Query(GetRectFromVector(position + resultPosition, radius));

                if(!items.Any())
                {
                    return resultPosition + position;
                }
            }

            return position;
        }
    }
}
