/*
 * Keeps each object in a node whose rectangle fully contains its bounds, and objectToNode records
 * that node. Insert sizes or doubles the root until it covers the object, then descends and splits
 * full leaves on the way. Remove detaches the object and merges subtrees that fall back under the
 * limit. Each object's BoundsChanged event reinserts it, and Query visits only nodes that touch
 * the searched area.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CSharpQuadTree
{
    // Objects kept by their bounds; the root grows to fit whatever is inserted.
    public class QuadTree<T> where T : class, IQuadObject
    {
        /// <summary>
        /// A node holds the objects that fit none of its children; children is null for a leaf and
        /// otherwise holds four quadrants indexed by Direction.
        /// </summary>
        private class Node
        {
            public Rect bounds;
            public Node parent;
            public Node[] children;
            public readonly List<T> objects = new List<T>();

            public Node(Rect bounds, Node parent)
            {
                this.bounds = bounds;
                this.parent = parent;
            }
        }

        private readonly Size minLeafSize;
        private readonly int maxObjectsPerLeaf;
        /// <summary>
        /// Lets Remove find an object's node without a search, and lets Insert ignore an object
        /// that is already stored.
        /// </summary>
        private readonly Dictionary<T, Node> objectToNode = new Dictionary<T, Node>();
        private Node root;

        public QuadTree(Size minLeafSize, int maxObjectsPerLeaf)
        {
            this.minLeafSize = minLeafSize;
            this.maxObjectsPerLeaf = maxObjectsPerLeaf;
        }

        public void Insert(T quadObject)
        {
            if (objectToNode.ContainsKey(quadObject))
            {
                return;
            }

            Rect bounds = quadObject.Bounds;
            if (root == null)
            {
                // The first root starts at the object's corner and rounds its size up to whole
                // leaf sizes, at least one; e.g. 10 by 10 leaves and an object 25 wide and 0 high
                // give a root 30 by 10.
                float width = Mathf.Max(minLeafSize.Width, Mathf.Ceil(bounds.width / minLeafSize.Width) * minLeafSize.Width);
                float height = Mathf.Max(minLeafSize.Height, Mathf.Ceil(bounds.height / minLeafSize.Height) * minLeafSize.Height);
                root = new Node(new Rect(bounds.x, bounds.y, width, height), null);
            }

            while (!Contains(root.bounds, bounds))
            {
                ExpandRoot(bounds);
            }

            InsertIntoNode(root, quadObject);
            quadObject.BoundsChanged += OnBoundsChanged;
        }

        public void Remove(T quadObject)
        {
            Node node;
            if (!objectToNode.TryGetValue(quadObject, out node))
            {
                return;
            }

            quadObject.BoundsChanged -= OnBoundsChanged;
            node.objects.Remove(quadObject);
            objectToNode.Remove(quadObject);

            // From the emptied node up to the root, any branch whose whole subtree holds at most
            // maxObjectsPerLeaf objects pulls them all into itself and becomes a leaf; the root's
            // rectangle never shrinks.
            for (; node != null; node = node.parent)
            {
                if (node.children != null && CountObjects(node) <= maxObjectsPerLeaf)
                {
                    CollapseInto(node, node);
                    node.children = null;
                }
            }
        }

        public List<T> Query(Rect bounds)
        {
            var result = new List<T>();
            if (root != null)
            {
                Query(root, bounds, result);
            }
            return result;
        }

        private void Query(Node node, Rect bounds, List<T> result)
        {
            // Every object lies within its node's rectangle, so a node that does not touch the
            // area cannot hold a match.
            if (!Overlaps(node.bounds, bounds))
            {
                return;
            }

            foreach (T quadObject in node.objects)
            {
                if (Overlaps(quadObject.Bounds, bounds))
                {
                    result.Add(quadObject);
                }
            }

            if (node.children != null)
            {
                foreach (Node child in node.children)
                {
                    Query(child, bounds, result);
                }
            }
        }

        private void InsertIntoNode(Node node, T quadObject)
        {
            Rect bounds = quadObject.Bounds;
            while (true)
            {
                // A leaf that one more object would put over the limit splits first, unless its
                // halves would be smaller than the minimum leaf; with a limit of 4, the fifth
                // object splits it.
                if (node.children == null && node.objects.Count + 1 > maxObjectsPerLeaf && CanSplit(node))
                {
                    Split(node);
                }

                Node target = null;
                if (node.children != null)
                {
                    foreach (Node child in node.children)
                    {
                        if (Contains(child.bounds, bounds))
                        {
                            target = child;
                            break;
                        }
                    }
                }

                // An object that crosses quadrant borders stays at this inner node, so inner nodes
                // and leaves that cannot split may hold more than the limit.
                if (target == null)
                {
                    node.objects.Add(quadObject);
                    objectToNode[quadObject] = node;
                    return;
                }
                node = target;
            }
        }

        private bool CanSplit(Node node)
        {
            return node.bounds.width >= minLeafSize.Width * 2f && node.bounds.height >= minLeafSize.Height * 2f;
        }

        private void Split(Node node)
        {
            float w = node.bounds.width / 2f;
            float h = node.bounds.height / 2f;
            float x = node.bounds.x;
            float y = node.bounds.y;
            node.children = new Node[4];
            // The south half lies at larger y: NW and NE start at y, and SW and SE start at y + h.
            node.children[(int)Direction.NW] = new Node(new Rect(x, y, w, h), node);
            node.children[(int)Direction.NE] = new Node(new Rect(x + w, y, w, h), node);
            node.children[(int)Direction.SW] = new Node(new Rect(x, y + h, w, h), node);
            node.children[(int)Direction.SE] = new Node(new Rect(x + w, y + h, w, h), node);

            var objects = new List<T>(node.objects);
            node.objects.Clear();
            foreach (T quadObject in objects)
            {
                Node target = Array.Find(node.children, c => Contains(c.bounds, quadObject.Bounds)) ?? node;
                target.objects.Add(quadObject);
                objectToNode[quadObject] = target;
            }
        }

        private void ExpandRoot(Rect bounds)
        {
            Rect old = root.bounds;
            bool growWest = bounds.x < old.x;
            bool growNorth = bounds.y < old.y;
            // The root grows west or north only when the object lies past that edge, and east or
            // south otherwise, and the old root becomes the matching quadrant; root (0,0,10,10)
            // and an object at x = -5, y = 3 give (-10,0,20,20), with the old root as NE.
            Direction oldPlace = growNorth ? (growWest ? Direction.SE : Direction.SW) : (growWest ? Direction.NE : Direction.NW);
            float x = growWest ? old.x - old.width : old.x;
            float y = growNorth ? old.y - old.height : old.y;

            var newRoot = new Node(new Rect(x, y, old.width * 2f, old.height * 2f), null);
            Split(newRoot);
            newRoot.children[(int)oldPlace] = root;
            root.parent = newRoot;
            root = newRoot;
        }

        private int CountObjects(Node node)
        {
            int count = node.objects.Count;
            if (node.children != null)
            {
                foreach (Node child in node.children)
                {
                    count += CountObjects(child);
                }
            }
            return count;
        }

        /// <summary>
        /// Moves every object below node into target and points objectToNode at target, leaving the
        /// child nodes empty before the caller drops them.
        /// </summary>
        private void CollapseInto(Node node, Node target)
        {
            if (node.children == null)
            {
                return;
            }

            foreach (Node child in node.children)
            {
                CollapseInto(child, target);
                foreach (T quadObject in child.objects)
                {
                    target.objects.Add(quadObject);
                    objectToNode[quadObject] = target;
                }
                child.objects.Clear();
            }
        }

        /// <summary>
        /// A moved object is inserted again from scratch, which may grow the root; Remove
        /// unsubscribes and Insert subscribes again, so one handler stays attached.
        /// </summary>
        private void OnBoundsChanged(object sender, EventArgs e)
        {
            T quadObject = sender as T;
            if (quadObject != null)
            {
                Remove(quadObject);
                Insert(quadObject);
            }
        }

        /// <summary>
        /// Edges are inclusive, so an object that touches a quadrant's border from inside still
        /// fits.
        /// </summary>
        private static bool Contains(Rect outer, Rect inner)
        {
            return inner.x >= outer.x && inner.y >= outer.y && inner.x + inner.width <= outer.x + outer.width && inner.y + inner.height <= outer.y + outer.height;
        }

        private static bool Overlaps(Rect a, Rect b)
        {
            // Rectangles that only touch count as overlapping, so Query also returns objects that
            // merely share an edge with the area.
            return a.x <= b.x + b.width && b.x <= a.x + a.width && a.y <= b.y + b.height && b.y <= a.y + a.height;
        }
    }
}
