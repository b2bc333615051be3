/*
 * Builds debug meshes for the world facade's Voronoi cells: one GameObject for each cell that has
 * customData, all under a static root named debugmeshes. Each cell becomes a fan with one triangle
 * per half-edge, joining the cell site to that edge's start and end points.
 */
using System.Collections.Generic;
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Core.LoaderTasks
{
    //\ingroup Loaders
    //! Класс TaskGenerateCellMeshes - загрузчика игровых ресурсов.
    /*!
        Создает отладочные полигоны ячеек диаграммы Вороного.
    */
    public class TaskGenerateCellMeshes : BaseLoaderTask
    {
        //! Генерирует полигоны в местах комнат.
        /*!
            \param cell Получить текущую комнату для рассчета полигонов между ними(Масщтабируемая карта).
            \param parent Получить родительский объект для подключения в иерархию дебаг полигонов.
        */
        public void GenerateMesh(Voronoi.Cell cell, Transform parent)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> indices = new List<int>();
            // Vertices are stored relative to the site, and the object is then placed at the site,
            // with the cell's 2D y mapped to world z.
            Vector3 pos = new Vector3(cell.site.x, 0, cell.site.y);

            foreach (var e in cell.halfEdges)
            {
                // Each triangle gets its own three vertices, including a new copy of the centre,
                // so a cell with 6 half-edges gives 18 vertices and 6 triangles.
                vertices.Add(Vector3.zero);
                vertices.Add(new Vector3(e.GetStartPoint().x - pos.x, 0, e.GetStartPoint().y - pos.z));
                vertices.Add(new Vector3(e.GetEndPoint().x - pos.x, 0, e.GetEndPoint().y - pos.z));

                indices.Add(vertices.Count - 3);
                indices.Add(vertices.Count - 2);
                indices.Add(vertices.Count - 1);
            }

            var mesh = new Mesh() { vertices = vertices.ToArray() };
            // The index array refers to the vertex list in order, so triangle k uses vertices 3k,
            // 3k+1 and 3k+2.
            mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);

            var meshGeo = new GameObject();
            meshGeo.transform.parent = parent;
            meshGeo.AddComponent<MeshFilter>().sharedMesh = mesh;
            meshGeo.AddComponent<MeshRenderer>();
            meshGeo.transform.position = pos;
        }

        public override int Tick()
        {
            GameObject objecgRootNode = new GameObject("debugmeshes") { isStatic = true };
            List<Voronoi.Cell> cells = GameController.instance.worldFacade.roomDistribution.GetCells();
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].customData != null)
                {
                    this.GenerateMesh(cells[i], objecgRootNode.transform);
                }
            }

            return 100;
        }
    }
}
