// Stand-in for Unity's Mesh (UnityEngine): vertex and index data held for real, with bounds, normals and combining.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];
        /// <summary>
        /// uv and normals keep and hand back the very array given, whereas Unity's getters return a
        /// fresh copy, so editing a fetched array here changes the mesh.
        /// </summary>
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Bounds bounds { get; set; }
        MeshTopology topology = MeshTopology.Triangles;
        public int vertexCount { get { return verts.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public void Clear()
        {
            verts = new Vector3[0];
            tris = new int[0];
            uv = new Vector2[0];
            normals = new Vector3[0];
            bounds = new Bounds();
        }

        /// <summary>
        /// submesh is ignored, so each call replaces the single index list; Unity sets the indices
        /// of the named submesh only.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            tris = (int[])indices.Clone();
            this.topology = topology;
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted vertex normals from the triangles.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            if (topology == MeshTopology.Triangles)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                    n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        // Merges the meshes into this one, their vertices moved by each instance's matrix.
        public void CombineMeshes(CombineInstance[] combine)
        {
            List<Vector3> v = new List<Vector3>(), nn = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> t = new List<int>();
            foreach (CombineInstance c in combine)
            {
                if (c.mesh == null) continue;
                int start = v.Count;
                Vector3[] cn = c.mesh.normals;
                Vector2[] cu = c.mesh.uv;
                for (int i = 0; i < c.mesh.verts.Length; i++)
                {
                    v.Add(c.transform.MultiplyPoint3x4(c.mesh.verts[i]));
                    nn.Add(i < cn.Length ? c.transform.MultiplyVector(cn[i]).normalized : Vector3.zero);
                    uvs.Add(i < cu.Length ? cu[i] : Vector2.zero);
                }
                foreach (int i in c.mesh.tris) t.Add(start + i);
            }
            Clear();
            verts = v.ToArray();
            tris = t.ToArray();
            normals = nn.ToArray();
            uv = uvs.ToArray();
            RecalculateBounds();
        }

        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.name = name;
            m.verts = (Vector3[])verts.Clone();
            m.tris = (int[])tris.Clone();
            m.uv = (Vector2[])uv.Clone();
            m.normals = (Vector3[])normals.Clone();
            m.bounds = bounds;
            m.topology = topology;
            return m;
        }
    }
}
