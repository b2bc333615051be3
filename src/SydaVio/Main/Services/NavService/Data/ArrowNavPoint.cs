/*
 * A navigation graph node identified by a string id. Its neighbour ids are in idArray, and
 * NavService uses the mutable integer data as the path cost from the current start point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Main.Services.NavService.Data
{
    public class ArrowNavPoint
    {
        private readonly string id;
        public List<string> idArray;
        public Vector2 position;
        private bool isPoiBound;
        public int data;

        public ArrowNavPoint(string id, Vector2 position, bool isPoiBound, string[] idArray)
        {
            this.position = position;
            this.isPoiBound = isPoiBound;
            this.id = id;
            this.idArray = new List<string>(idArray);
        }

        /// <summary>
        /// Equality and the hash both depend only on id, so two points with the same id count as
        /// equal whatever their position or neighbours.
        /// </summary>
        public override bool Equals(object obj)
        {
            var navPoint = obj as ArrowNavPoint;
            if (navPoint == null)
            {
                return false;
            }
            return navPoint.id == id;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode() + id.GetHashCode();
        }

        public bool IsPoiBound()
        {
            return isPoiBound;
        }

        public Vector3 GetPosition()
        {
            return position;
        }

        public string GetId()
        {
            return id;
        }
    }
}
