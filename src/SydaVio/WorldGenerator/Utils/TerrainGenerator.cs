/*
 * Builds and fills the Unity terrain for a generated world. GenerateTerrain creates the terrain
 * sized from the world size, and GenerateHeights then raises the areas covered by rooms. Brushes
 * register splat and detail textures through AddSplotTexture and AddDetailTexture, which hand back
 * layer indices, and FlushPrototypes copies the collected prototypes onto the terrain data. The
 * static setters turn world coordinates into texel indices and write into alpha and detail arrays
 * held by the caller, while ClearDetailRuntime edits the live terrain directly. CreateColliders
 * separately places box colliders along Voronoi edges that border cells carrying custom data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using SydaVio.Core;
using SydaVio.WorldGenerator.Containers;
using Voronoi;

namespace SydaVio.WorldGenerator.Utils
{
    /// <summary>
    /// Класс-обертка над terrain приложения Unity для генерации коллайдеров, растительности.
    /// </summary>
    public class TerrainGenerator
    {
        /// <summary>
        /// World size in world units as passed in; the terrain resolutions derive from its next
        /// power of two.
        /// </summary>
        private readonly int m_WorldSize;

        /// <summary>
        /// Parallel to terrainSplats by index: entry i is the path that produced splat layer i.
        /// </summary>
        public List<string> splatTexturePaths = new List<string>();
        private List<SplatPrototype> terrainSplats = new List<SplatPrototype>();
        /// <summary>
        /// Maps a path to its layer index, so registering the same path again returns the same
        /// layer.
        /// </summary>
        private Dictionary<string, int> terrainSplatsTexDict = new Dictionary<string, int>();

        public List<string> detailTexturePaths = new List<string>();
        private List<DetailPrototype> terrainDetails = new List<DetailPrototype>();
        /// <summary>
        /// Keys may carry trailing '#' characters when a path is registered again with force, so
        /// one path can own several detail layers.
        /// </summary>
        private Dictionary<string, int> terrainDetailsTexDict = new Dictionary<string, int>();

        private Terrain m_Terrain;

        public TerrainGenerator(int worldSize)
        {
            this.m_WorldSize = worldSize;
        }

        /// <summary>
        /// Builds one box over a Voronoi edge. The box sits at the edge midpoint at height 0, its
        /// length runs along the local x axis, and it is 500 tall and 1 thick.
        /// </summary>
        public void GenerateCollider(Voronoi.HalfEdge edge, Transform parentTransform)
        {
            Vector3 v2 = new Vector3(edge.GetStartPoint().x, 0f, edge.GetStartPoint().y);
            Vector3 v3 = new Vector3(edge.GetEndPoint().x, 0f, edge.GetEndPoint().y);


            // After the swap v3 never has the larger z, so v3_ - center points toward lower or
            // equal z. The unsigned 0–180 degree angle from Vector2.Angle is therefore taken
            // toward a consistent side, whatever the edge's direction.
            if (v2.z < v3.z)
            {
                Vector3 temp = v3;
                v3 = v2;
                v2 = temp;
            }

            Vector2 v2_ = new Vector2(v2.x, v2.z);
            Vector2 v3_ = new Vector2(v3.x, v3.z);

            // Midpoint of the edge: endpoints (0,0) and (4,2) give center (2,1) and width √20 ≈
            // 4.47.
            Vector2 center = (v3_ - v2_) / 2 + v2_;

            float width = (v3_ - v2_).magnitude;

            GameObject collider = new GameObject();
            collider.isStatic = true;
            collider.transform.parent = parentTransform;
            collider.transform.position = new Vector3(center.x, 0, center.y);
            collider.transform.rotation = Quaternion.Euler(new Vector3(0, Vector2.Angle(Vector2.right, v3_ - center), 0));

            BoxCollider col = collider.AddComponent<BoxCollider>();
            col.size = new Vector3(width, 500, 1);
        }

        /// <summary>
        /// Colliders go only on cells without customData that touch at least one cell with it, and
        /// only on the edges those two cells share.
        /// </summary>
        public void CreateColliders()
        {
            GameObject walls = new GameObject("walls");
            walls.isStatic = true;

            // Neighbor ids are used directly as indices into this list, so the list order must
            // match the cell ids.
            List<Cell> cells = GameController.instance.worldFacade.roomDistribution.GetCells();

            for (int i = 0; i < cells.Count; ++i)
            {
                if (cells[i].customData != null)
                {
                    continue;
                }

                // This pre-check lets cells with no custom-data neighbor skip the edge loop
                // entirely.
                bool found = false;

                foreach (int id in cells[i].GetNeighborIds())
                {
                    if (cells[id].customData != null)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    continue;
                }

                foreach(HalfEdge edge in cells[i].halfEdges)
                {
                    foreach (int id in cells[i].GetNeighborIds())
                    {
                        if (cells[id].customData != null)
                        {
                            // An edge borders the neighbor when the neighbor's site is one of the
                            // edge's two sites. One collider is created for each matching pair of
                            // edge and neighbor.
                            if (cells[id].site == edge.edge.lSite || cells[id].site == edge.edge.rSite)
                            {
                                GenerateCollider(edge, walls.transform);
                            }
                        }
                    } 
                }
            }
        }

        public Terrain GetTerrain()
        {
            return m_Terrain;
        }

        /// <summary>
        /// Создает ландшафт на карте. Должен вызываться при инициализации каждой карты.
        /// Следующим необходимо вызвать <code>GenerateHeights</code>
        /// </summary>
        public void GenerateTerrain()
        {
            // Resolutions are powers of two derived from the world size. A size of 500 rounds up
            // to 512, giving a 512 base map and 256 for the alphamap, detail map and heightmap,
            // while the physical size stays 500 × 100 × 500.
            TerrainData data = new TerrainData();
            int newWorldSize = Mathf.NextPowerOfTwo(m_WorldSize);
            data.baseMapResolution = newWorldSize;
            data.alphamapResolution = newWorldSize / 2;
            // 16 is the detail resolution per patch.
            data.SetDetailResolution(newWorldSize / 2, 16);
            data.wavingGrassAmount = 0.138f;
            data.heightmapResolution = newWorldSize / 2;
            data.size = new Vector3(m_WorldSize, 100, m_WorldSize);
            m_Terrain = Terrain.CreateTerrainGameObject(data).GetComponent<Terrain>();
            m_Terrain.gameObject.layer = LayerMask.NameToLayer("Terrain");
            m_Terrain.basemapDistance = 75f;
            m_Terrain.detailObjectDistance = 75f;
            m_Terrain.castShadows = true;
            m_Terrain.drawTreesAndFoliage = true;
            // Only the game scene gets a custom material, and the world type picks between the
            // TDiffuse and TDiffuseGlow shaders; any other scene uses the built-in legacy diffuse
            // material.
            if (Application.loadedLevelName.ToLower() == "game") // Костылнул
            {
                if (GameController.instance.worldFacade.worldConfig.worldType == WorldConfig.eWorldType.WORLD_TYPE_NORMAL)
                {
                    m_Terrain.materialType = Terrain.MaterialType.Custom;
                    Shader shader = Shader.Find("Nature/Terrain/TDiffuse");
                    m_Terrain.materialTemplate = new Material(shader);
                }
                else
                {
                    m_Terrain.materialType = Terrain.MaterialType.Custom;
                    Shader shader = Shader.Find("Nature/Terrain/TDiffuseGlow");
                    m_Terrain.materialTemplate = new Material(shader);
                }
            }
            else
            {
                m_Terrain.materialType = Terrain.MaterialType.BuiltInLegacyDiffuse;
            }
        }

        /// <summary>
        /// Генерирует ландшафт. Необходимо вызывать до создания снэпшотка граафа генерации.
        /// </summary>
        public void GenerateHeights(RoomDistribution roomDistribution)
        {
            // GenerateTerrain must have run first, since m_Terrain is only assigned there.
            float[,] heights = m_Terrain.terrainData.GetHeights(0, 0, m_Terrain.terrainData.heightmapWidth, m_Terrain.terrainData.heightmapHeight);
            for (int y = 0; y < heights.GetLength(0); y++)
                for (int x = 0; x < heights.GetLength(1); x++)
                {
                    // The heights array is indexed [row, column] with rows along world z, so the
                    // sample written at heights[x, y] takes world x from y and world z from x.
                    float wx = y / (float)m_Terrain.terrainData.heightmapWidth * m_WorldSize;
                    float wy = x / (float)m_Terrain.terrainData.heightmapHeight * m_WorldSize;
                    // Heights are fractions of the terrain's 100-unit height: a room area becomes
                    // 50 units high and everything else 1 unit.
                    if (roomDistribution.GetRoom(wx, wy) != null)
                    {
                        heights[x, y] = 0.5f;
                    }
                    else
                    {
                        heights[x, y] = 0.01f;
                    }
                }

            m_Terrain.terrainData.SetHeights(0, 0, heights);
            // Flush makes the changed heights take effect on the terrain.
            m_Terrain.Flush();
        }

        /// <summary>
        /// Returns the splat layer index for a texture path and creates the prototype on first use.
        /// Indices only grow, so values handed out earlier stay valid.
        /// </summary>
        public int AddSplotTexture(string tex)
        {
            if (terrainSplatsTexDict.ContainsKey(tex))
                return terrainSplatsTexDict[tex];

            SplatPrototype prot = new SplatPrototype();
            prot.texture = GameFacadeSingleton.Instance.textureDatabase.GetTexture(tex, TextureFormat.ARGB32, true, true, true, 256);
            // A sibling file with a .normal suffix is optional; when it exists, it is converted to
            // a normal map for this layer.
            if (File.Exists(PathUtils.GetPath(tex + ".normal")))
            {
                Texture2D normal = GameFacadeSingleton.Instance.textureDatabase.GetTexture(tex + ".normal", TextureFormat.ARGB32, true, true, true, 256);
                normal = GameFacadeSingleton.Instance.textureDatabase.ConvertToNormalMap(normal);
                prot.normalMap = normal;
            }
            // Tile size, metallic and offset come from the texture database's per-texture options.
            goliath.core.databases.TerrainTextureOptions options = GameFacadeSingleton.Instance.textureDatabase.GetTextureOptions(tex);
            prot.tileSize = options.size;
            prot.metallic = options.metallic;
            prot.tileOffset = options.offset;

            splatTexturePaths.Add(tex);
            terrainSplats.Add(prot);
            terrainSplatsTexDict.Add(tex, terrainSplats.Count - 1);


            return terrainSplats.Count - 1;
        }

        /// <summary>
        /// Returns a detail layer index. A repeated path reuses the first registration unless force
        /// is set, in which case a new layer with its own colors and sizes is created.
        /// </summary>
        public int AddDetailTexture(string tex, Color health, Color dry, float minWidth, float maxWidth, float minHeight, float maxHeight, float noise, bool force = false)
        {
            if (terrainDetailsTexDict.ContainsKey(tex) && !force)
                return terrainDetailsTexDict[tex];

            DetailPrototype prot = new DetailPrototype();
            prot.renderMode = DetailRenderMode.GrassBillboard;
            prot.prototypeTexture = SydaVio.Core.GameController.instance.gameFacadeInstance.textureDatabase.GetTexture(tex, TextureFormat.ARGB32, false, true, true, 64);
            prot.healthyColor = health;
            prot.dryColor = dry;
            prot.minWidth = minWidth;
            prot.minHeight = minHeight;
            prot.maxWidth = maxWidth;
            prot.maxHeight = maxHeight;
            // The path list records the name before any '#' suffix is added, so it stays parallel
            // to terrainDetails with plain names.
            detailTexturePaths.Add(tex);

            // Builds a unique key: with "grass" and "grass#" already present, the new key becomes
            // "grass##".
            while(terrainDetailsTexDict.ContainsKey(tex))
            {
                tex += "#";
            }
            terrainDetails.Add(prot);
            terrainDetailsTexDict.Add(tex, terrainDetails.Count - 1);

            return terrainDetails.Count - 1;
        }

        /// <summary>
        /// Must run after all registrations. The alpha array later passed to the setters needs at
        /// least one layer per splat prototype.
        /// </summary>
        public void FlushPrototypes()
        {
            m_Terrain.terrainData.splatPrototypes = terrainSplats.ToArray();
            m_Terrain.terrainData.detailPrototypes = terrainDetails.ToArray();
        }

        public static void SetTerrainTexAlphaWorld(Terrain terrain, float[,,] alphaMaps, float x, float y, int texIndex, float alpha, bool isNullOther = true, bool balanceOther = false)
        {
            // World to texel is floor(x × alphamapResolution / worldSize); with 256 and 500, x =
            // 100 gives floor(51.2) = 51.
            int iX = Mathf.FloorToInt(x * terrain.terrainData.alphamapResolution / GameController.instance.worldFacade.worldSize);
            int iY = Mathf.FloorToInt(y * terrain.terrainData.alphamapResolution / GameController.instance.worldFacade.worldSize);
            SetTerrainTexAlpha(terrain, alphaMaps, iX, iY, texIndex, alpha, isNullOther, balanceOther);
        }

        public static void SetTerrainTexAlpha(Terrain terrain, float[,,] alphaMaps, int x, int y, int texIndex, float alpha, bool isNullOther = true, bool balanceOther = false)
        {
            // Recomputes the alphamap width the same way GenerateTerrain sets it, and ignores
            // negative layer indices and points outside that width without any error.
            int alphaMapRes = Mathf.NextPowerOfTwo(GameController.instance.worldFacade.worldSize) / 2;

            if (texIndex >= 0 && x >= 0 && y >= 0 && x < alphaMapRes && y < alphaMapRes)
            {
                // With isNullOther the texel ends up holding a single layer; without it only the
                // target weight changes and the others keep theirs.
                if (isNullOther)
                {
                    for (int z = 0; z < alphaMaps.GetLength(2); z++)
                    {
                        if ( z == texIndex)
                            alphaMaps[y, x, z] = Mathf.Clamp(alpha, 0, 1f);
                        else
                        {
                            alphaMaps[y, x, z] = 0f;
                        }
                    }
                }
                else
                {
                    alphaMaps[y, x, texIndex] = Mathf.Clamp(alpha, 0, 1);
                }

                // Rescales all weights to sum to 1. Weights 0.7 and 0.3, plus a third layer set to
                // 0.5, sum to 1.5 and become about 0.47, 0.2 and 0.33.
                if (balanceOther)
                {
                    float otherSumm = 0f;
                    for (int z = 0; z < alphaMaps.GetLength(2); z++)
                    {
                        otherSumm += alphaMaps[y, x, z];
                    }

                    for (int z = 0; z < alphaMaps.GetLength(2); z++)
                    {
                        alphaMaps[y, x, z] /= otherSumm;
                    }
                }
            }
        }

        public static void SetMinimumTerrainTexAlphaWorld(Terrain terrain, float[,,] alphaMaps, float x, float y, int texIndex, float alpha, bool isNullOther = true)
        {
            int iX = Mathf.FloorToInt(x * terrain.terrainData.alphamapResolution / GameController.instance.worldFacade.worldSize);
            int iY = Mathf.FloorToInt(y * terrain.terrainData.alphamapResolution / GameController.instance.worldFacade.worldSize);
            SetMinimumTerrainTexAlpha(terrain, alphaMaps, iX, iY, texIndex, alpha, isNullOther);
        }

        /// <summary>
        /// Only ever raises a layer: if its weight already exceeds alpha nothing changes. Otherwise
        /// the target gets alpha, unclamped, and the other layers share 1 − alpha in their previous
        /// proportions.
        /// </summary>
        public static void SetMinimumTerrainTexAlpha(Terrain terrain, float[,,] alphaMaps, int x, int y, int texIndex, float alpha, bool isNullOther = true)
        {
            int alphaMapRes = Mathf.NextPowerOfTwo(GameController.instance.worldFacade.worldSize) / 2;

            if (texIndex >= 0 && x >= 0 && y >= 0 && x < alphaMapRes && y < alphaMapRes)
            {
                float prev = alphaMaps[y, x, texIndex];
                if (prev >  alpha)
                    return;

                alphaMaps[y, x, texIndex] = alpha;

                float otherSumm = 0f;
                // Iterates over the terrain's splat prototypes, so FlushPrototypes must have run
                // first.
                for (int z = 0; z < terrain.terrainData.splatPrototypes.Length; z++)
                {
                    if (z == texIndex)
                        continue;
                    otherSumm += alphaMaps[y, x, z];
                }
                float s = 1f - alpha; 
                for (int z = 0; z < terrain.terrainData.splatPrototypes.Length; z++)
                {
                    if (z == texIndex)
                        continue;
                    // With the other layers at 0.6 and 0.2 and the target raised to 0.5, their sum
                    // of 0.8 is scaled to 0.5, giving 0.375 and 0.125; layers that sum to 0 stay
                    // 0.
                    alphaMaps[y, x, z] = otherSumm > 0f ? alphaMaps[y, x, z] / otherSumm * s : 0f;
                }
            }
        }

        public static void SetDetailWorld(Terrain terrain, List<int[,]> detailMaps, float x, float y, int detail, int value)
        {
            // Same floor conversion as the alpha setters, but against the detail resolution.
            int iX = Mathf.FloorToInt(x * terrain.terrainData.detailResolution / GameController.instance.worldFacade.worldSize);
            int iY = Mathf.FloorToInt(y * terrain.terrainData.detailResolution / GameController.instance.worldFacade.worldSize);
            SetDetail(terrain, detailMaps, iX, iY, detail, value);
        }

        /// <summary>
        /// Writes the density into detailMaps[detail] at [y, x], but only when the terrain exists,
        /// the layer is a registered prototype and the cell lies inside the detail map. If the list
        /// has no entry at that index, nothing is written.
        /// </summary>
        public static void SetDetail(Terrain terrain, List<int[,]> detailMaps, int x, int y, int detail, int value)
        {
            if(terrain != null)
                if (detail >= 0 && detail < terrain.terrainData.detailPrototypes.Length)
                    if (x < terrain.terrainData.detailWidth && y < terrain.terrainData.detailHeight)
                        if (x >= 0 && y >= 0)
                        {
                            for (int i = 0; i < detailMaps.Count; i++)
                            {
                                if (i == detail)
                                {
                                    detailMaps[i][y, x] = value;
                                }
                            }
                        }
        }

        /// <summary>
        /// Works directly on the active terrain's data rather than on generation arrays, and the
        /// cleared area is a square, not a circle.
        /// </summary>
        public static void ClearDetailRuntime(Vector3 position, float radius)
        {
            Terrain terrain = Terrain.activeTerrain;
            int iX = Mathf.FloorToInt(position.x * terrain.terrainData.detailResolution / GameController.instance.worldFacade.worldSize);
            int iY = Mathf.FloorToInt(position.z * terrain.terrainData.detailResolution / GameController.instance.worldFacade.worldSize);
            // With detail resolution 256 and world size 500, a radius of 5 gives floor(2.56) = 2
            // cells. The block then runs from iX − 2 up to, but not including, iX + 2, four cells
            // per side before clamping.
            int radiusD = Mathf.FloorToInt(radius * terrain.terrainData.detailResolution / GameController.instance.worldFacade.worldSize);

            int max = terrain.terrainData.detailPrototypes.Length;


            int sx = iX - radiusD;
            int ex = iX + radiusD;

            int sy = iY - radiusD;
            int ey = iY + radiusD;
            // Clamping keeps the block inside the detail map; the end values are exclusive.
            if (sx < 0) sx = 0;
            if (sy < 0) sy = 0;
            if (ex > terrain.terrainData.detailWidth) ex = terrain.terrainData.detailWidth;
            if (ey > terrain.terrainData.detailHeight) ey = terrain.terrainData.detailHeight;

            for (int i = 0; i < max; i++)
            {
                // Each prototype layer is read, zeroed and written back at the same offset.
                int[,] map = terrain.terrainData.GetDetailLayer(sx, sy, ex - sx, ey - sy, i);
                for (int ii = 0; ii < map.GetLength(0); ii++)
                {

                    for (int j = 0; j < map.GetLength(1); ++j)
                    {
                        map[ii, j] = 0;
                    }
                }
                terrain.terrainData.SetDetailLayer(sx, sy, i, map);
            }
        }
    }
}
