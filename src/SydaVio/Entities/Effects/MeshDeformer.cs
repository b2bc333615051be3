/*
 * Bends a mesh so it hugs the terrain: each vertex shifts by the gap between the world height at
 * its x and z and its own world y, plus 0.5. It runs once in Awake and again in any Update that
 * finds the transform moved. LateUpdate clears the moved flag so the mesh is recomputed only after
 * a new move.
 */
using SydaVio.Core;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Entities.Effects
{
	public class MeshDeformer : MonoBehaviour
	{
		private MeshFilter meshFilter;

        private float timer = 0;

		public void Awake()
		{
            meshFilter = GetComponent<MeshFilter>();

            CalculateMesh();


		}

        public void CalculateMesh()
        {
            Vector3[] newVertices = meshFilter.sharedMesh.vertices;
            float EN = 0;
            for (int index = 0; index < meshFilter.sharedMesh.vertexCount; index++)
            {
                Vector3 position = transform.TransformPoint(meshFilter.sharedMesh.vertices[index]);
                float height = GameController.instance.worldFacade.GetHeight(position.x, position.z);
                // Example: terrain height 10 under a vertex at world y 7 gives differ 3, so its
                // local y rises by 3.5.
                float differ = height - position.y;
                newVertices[index] = new Vector3(meshFilter.sharedMesh.vertices[index].x, meshFilter.sharedMesh.vertices[index].y + differ + 0.5f, meshFilter.sharedMesh.vertices[index].z);
                EN += differ;
            }

            meshFilter.mesh.vertices = newVertices;
            meshFilter.sharedMesh.RecalculateBounds();
			meshFilter.sharedMesh.RecalculateNormals();
        }

        public void Update()
        {
            if (transform.hasChanged)
            {
                CalculateMesh();
            }
        }

        public void LateUpdate()
        {
            transform.hasChanged = false;
        }
		
    }
}
