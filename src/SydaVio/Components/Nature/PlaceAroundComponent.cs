/*
 * Lays out evenly spaced points on a ring around the owning entity and gives each one to at most
 * one visitor at a time. OnLoad builds the point list once, then BindPlace gives a visitor the
 * nearest free, walkable point and keeps it under the visitor's GameObject until UnbindPlace drops
 * it. Awake and OnLoad must run before binding, since both collections are created there.
 * Vector3.zero is returned when no point can be given.
 */
using System.Collections.Generic;
using Apex.PathFinding;
using Apex.Units;
using Apex.WorldGeometry;
using SydaVio.Core;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Компонент позволяет занять уникальные места вокруг объекта, выстроенные по кругу точки для объекта
    /// Конфигурация:
    /// pointsCount - количество точек
    /// pointDistance - расстояние на которое сдвигается точка от радиуса
    /// </summary>
    public class PlaceAroundComponent : BaseComponent
    {
        private List<Vector3> positions;
        private Dictionary<GameObject, Vector3> currentVisitors;

        public override void Awake()
        {
            base.Awake();
            currentVisitors = new Dictionary<GameObject, Vector3>();
        }

        public override void OnLoad(Zentevel.WorldStream.Grid.SpaceStorage storage)
        {
            base.OnLoad(storage);
            int count = Entity.config.GetInt("pointsCount", 0);
            positions = new List<Vector3>();
            for (int i = 0; i < count; i++)
            {
                // Points are spread by equal angles, so with pointsCount 4 they sit at 0, 90, 180
                // and 270 degrees, pointDistance beyond the entity radius.
                Quaternion quaternion = Quaternion.Euler(0, i * (360f / count), 0);
                Vector3 pos = quaternion * (Vector3.forward * (Entity.config.GetFloat("pointDistance", 0) + Entity.radius)) + Entity.cachedTransform.position;
                // Height comes from the terrain, and points failing the place check are dropped,
                // so the list may hold fewer than pointsCount.
                pos.y = GameController.instance.worldFacade.GetHeight(pos.x, pos.z);
                if(DistanceHelper.IsAvaliblePlace(pos))
                    positions.Add(pos);
            }
        }

        public Vector3 BindPlace(GameEntity visitor)
        {
            // A visitor that is already bound gets the same point back, so repeated calls do not
            // take a second point.
            if (currentVisitors.ContainsKey(visitor.gameObject))
                return currentVisitors[visitor.gameObject];
            if (currentVisitors.Count >= positions.Count)
                return Vector3.zero;
            IGrid target = GridManager.instance.GetGrid(Entity.cachedTransform.position);
            float dist = float.MaxValue;
            int index = -1;
            for (int i = 0; i < positions.Count; i++)
            {
                Cell cell = target.GetCell(positions[i]);
                // A point counts as taken when a bound visitor holds an equal Vector3 value.
                if(currentVisitors.ContainsValue(positions[i]))
                    continue;
                // Walkability is checked for this visitor's own unit.
                if (!PathingAStar.CheckWalkable(cell, visitor.GetComponent<UnitComponent>()))
                    continue;
                float distance = Vector3.Distance(visitor.cachedTransform.position, positions[i]);
                if (distance < dist)
                {
                    dist = distance;
                    index = i;
                }
            }
            if (index == -1)
                return Vector3.zero;
            currentVisitors.Add(visitor.gameObject, positions[index]);
            return positions[index];
        }

        public void UnbindPlace(GameEntity visitor)
        {
            if (currentVisitors.Count == 0)
                return;
            if (currentVisitors.ContainsKey(visitor.gameObject))
            {
                currentVisitors.Remove(visitor.gameObject);
            }
        }

        private void OnDrawGizmosSelected()
        {
            Color c = Gizmos.color;
            for (int i = 0; i < positions.Count; i++)
            {
                // Red marks bound points and blue marks free ones.
                Gizmos.color = currentVisitors.ContainsValue(positions[i]) ? Color.red : Color.blue;
                Gizmos.DrawSphere(positions[i], .2f);
            }
            Gizmos.color = c;
        }
    }
}
