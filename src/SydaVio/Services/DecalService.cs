/*
 * Pools flat textured quads used as fading ground decals. Awake builds the pool template: a
 * transparent-decal material, an empty mesh and a DecalObject. AddDecal takes a quad from the
 * pool, optionally lifts it just above terrain height, sets its texture, rebuilds its mesh to the
 * texture's size and records its lifetime in four parallel lists. Update fades every live decal
 * and returns expired quads to the pool. DecalObject.OnFetch replaces the shared material and mesh
 * with per-instance copies, made by Unity's material and mesh getters, so later edits through
 * sharedMaterial and sharedMesh touch only that decal.
 */
using SydaVio.Core;
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Services
{
    public class DecalObject : MonoBehaviour
    {
        [System.NonSerialized]
        bool isDataCopied;

        public void OnFetch()
        {
            // The flag makes the copy happen once per instance, so repeated fetches keep the same
            // copies.
            if (!isDataCopied)
            {
                isDataCopied = true;
                MeshRenderer renderer = GetComponent<MeshRenderer>();
                renderer.sharedMaterial = renderer.material;

                MeshFilter filter = GetComponent<MeshFilter>();
                filter.sharedMesh = filter.mesh;
            }
        }
    }
    public class DecalService : MonoBehaviourService
    {
        ObjectPool pool;
        /// <summary>
        /// Parallel lists: index i in quads, times, maxTimes and materials belongs to the same
        /// decal, so every add and removal must touch all four.
        /// </summary>
        List<GameObject> quads;
        List<float> times;
        List<float> maxTimes;
        List<Material> materials;

        public void Awake()
        {
            quads = new List<GameObject>();
            times = new List<float>();
            maxTimes = new List<float>();
            materials = new List<Material>();

            pool = this.gameObject.AddComponent<ObjectPool>();
            GameObject parent = new GameObject("pooled_decal_system");

            MeshRenderer renderer = parent.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Goliath/TransparentDecal"));
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            parent.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            parent.AddComponent<DecalObject>();

            pool.Setup(parent, 10);
            // The template itself is deactivated so it never renders.
            parent.SetActive(false);
        }

        public void AddDecal(Vector3 position, float rotation, float lifeTime, string texturePath, float scale = 1, bool fixHeight = true, bool flipX = false)
        {
            GameObject quad = pool.Fetch(true);
            quad.SetActive(true);
            if (fixHeight)
            {
                // Places the quad 0.1 above the terrain height at its x/z.
                position.y = GameController.instance.worldFacade.GetHeight(position.x, position.z) + 0.1f;
            }
            quad.transform.position = position;
            var renderer = quad.GetComponent<MeshRenderer>();
            var texture = GameFacadeSingleton.Instance.textureDatabase.GetTexture(texturePath, TextureFormat.ARGB32, false, true, true, 64);
            var mat = renderer.sharedMaterial;
            mat.SetTexture("_MainTex", texture);
            // Starts at 2, the top of the scale Update uses (remaining fraction times 2).
            mat.SetFloat("_Alpha", 2);
            // Size is texture pixels times pixelPerUnit; for example, a 128-pixel-wide texture
            // gives width 128 × pixelPerUnit.
            CreateQuad(quad.GetComponent<MeshFilter>().sharedMesh, position, texture.width * GameController.pixelPerUnit, texture.height * GameController.pixelPerUnit, rotation, scale, flipX);

            materials.Add(mat);
            quads.Add(quad);
            times.Add(lifeTime);
            maxTimes.Add(lifeTime);
        }

        /// <summary>
        /// Alpha is clamp01(remaining / lifetime) × 2, so a 4-second decal with 1 second left gets
        /// 0.5. At most one expired decal is removed per frame: RemoveAt shifts later indices, so
        /// the loop breaks and any other expired entries go on following frames.
        /// </summary>
        public override void Update()
        {
            for (int i = 0; i < times.Count; i++)
            {
                times[i] -= Time.deltaTime;
                materials[i].SetFloat("_Alpha", Mathf.Clamp01(times[i] / maxTimes[i]) * 2);
            }
            for (int i = 0; i < times.Count; i++)
            {
                if (times[i] < 0)
                {
                    pool.Release(quads[i]);
                    quads[i].SetActive(false);
                    times.RemoveAt(i);
                    quads.RemoveAt(i);
                    materials.RemoveAt(i);
                    maxTimes.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears and rebuilds the mesh as a width × height quad in the local XZ plane, centred on
        /// the origin. Vertices are scaled first, then rotated by rotation degrees about Y. flipX
        /// negates the U coordinates.
        /// </summary>
        void CreateQuad(Mesh mesh, Vector3 position, float width, float height, float rotation, float scale = 1, bool flipX = false)
        {
            mesh.Clear();
            Vector3[] vertices = new Vector3[]
            {
                new Vector3(-width/2,0,-height/2),
                new Vector3(width/2,0,-height/2),
                new Vector3(width/2,0,height/2),
                new Vector3(-width/2,0,height/2)
            };

            int[] triangles = new int[]{
                0,
                2,
                1,

                2,
                0,
                3
            };

            float flip = flipX ? -1f : 1f;
            Vector2[] uv = new Vector2[]
            {
                new Vector2(flip * 0f,0f),
                new Vector2(flip * 1f,0f),
                new Vector2(flip * 1f,1f),
                new Vector2(flip * 0f,1f)
            };
            var rot = Quaternion.Euler(0, rotation, 0);
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = rot * (scale * vertices[i]);
            }

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
        }
    }
}
