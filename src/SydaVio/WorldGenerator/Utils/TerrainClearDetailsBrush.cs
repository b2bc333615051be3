/*
 * Paints terrain splat weights and detail layers through brushes derived from TerrainBrush, and
 * wraps a Voronoi cell as a circle for spatial queries. Each brush's RegisterTextures registers
 * its texture or detail prototype with the TerrainGenerator and keeps the returned index. Its
 * Apply overloads later write into the shared alphaMaps and detailMaps arrays through
 * TerrainGenerator's world-coordinate setters using that index, so RegisterTextures must run
 * before any Apply that paints. The overloads cover a circle, a Voronoi cell, a single point, a
 * mask texture placed at an offset and, for roads, a segment. Most painting overloads also clear
 * every detail layer where they paint.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Voronoi;
using SydaVio.Core;
using SydaVio.NewScattering;

namespace SydaVio.WorldGenerator.Utils
{
    /// <summary>
    /// Removes all detail layers inside a circle and leaves splat textures untouched. It registers
    /// nothing, so it holds no index, and only the circle overload changes the maps.
    /// </summary>
    public class TerrainClearDetailsBrush : TerrainBrush
    {
        public TerrainClearDetailsBrush(string path)
        {

        }

        public override void RegisterTextures(Terrain terrain, TerrainGenerator terrainGenerator)
        {
            
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, float sx, float sy, float radius)
        {
            // The scan visits a square in unit steps starting from the corner, and the strict
            // distance check keeps only points inside the circle. For sx = 10, sy = 10 and radius
            // 2, x and y run over 8 to 11, and (8, 10) is dropped because its distance is exactly
            // 2.
            for (float x = sx - radius; x < sx + radius; x++)
            {
                for (float y = sy - radius; y < sy + radius; y++)
                {
                    if (Vector2.Distance(new Vector2(x, y), new Vector2(sx, sy)) < radius)
                    {
                        for (int i = 0; i < detailMaps.Count; i++)
                        {
                            TerrainGenerator.SetDetailWorld(terrain, detailMaps, x, y, i, 0);
                        }
                    }
                }
            }
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Cell cell)
        {
            
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, float x, float y)
        {
            
        }
    }

    /// <summary>
    /// Paints one splat texture over cells, points and masks, clearing detail layers wherever it
    /// paints a point or mask pixel.
    /// </summary>
    public class TerrainMaskBrush : TerrainBrush
    {
        private string m_Path;

        private int m_TextureIndex;

        public TerrainMaskBrush(string path)
        {
            m_Path = path;
        }

        public override void RegisterTextures(Terrain terrain, TerrainGenerator terrainGenerator)
        {
            base.RegisterTextures(terrain, terrainGenerator);

            // AddSplotTexture returns the layer index that every SetTerrainTexAlphaWorld call of
            // this brush later uses as its alphamap channel.
            m_TextureIndex = terrainGenerator.AddSplotTexture(m_Path);
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, float sx, float sy, float radius)
        {
            base.Apply(alphaMaps, detailMaps, terrain, sx, sy, radius);

            // In the circle overload this brush only clears details; its texture is not painted
            // here.
            for (float x = sx - radius; x < sx + radius; x++)
            {
                for (float y = sy - radius; y < sy + radius; y++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), new Vector2(sx, sy));

                    if (distance < radius)
                    {
                        for(int i = 0; i < detailMaps.Count; i ++)
                        {
                            TerrainGenerator.SetDetailWorld(terrain, detailMaps, x, y, i, 0);
                        }
                    }
                }
            }
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Cell cell)
        {
            base.Apply(alphaMaps, detailMaps, terrain, cell);

            Bounds bounds = cell.GetBounds();
            // step is half the world size of one alphamap texel, so each texel is sampled about
            // twice per axis; a worldSize of 1024 and a resolution of 512 give a step of 1. The
            // bounds are widened by one step on each side so texels along the cell edge are
            // reached, and bounds z serves as the second world coordinate.
            float step = (GameController.instance.worldFacade.worldSize / (float)terrain.terrainData.alphamapResolution) * 0.5f;

            for (float x = bounds.min.x - step; x < bounds.max.x + step; x += step)
            {
                for (float y = bounds.min.z - step; y < bounds.max.z + step; y += step)
                {
                    // Only samples for which PointIntersection returns zero or more are painted,
                    // and they get full weight.
                    if (cell.PointIntersection(x, y) >= 0)
                        TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndex, 1f, true);
                }
            }
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, float x, float y)
        {
            base.Apply(alphaMaps, detailMaps, terrain, x, y);

            for (int i = 0; i < detailMaps.Count; i++)
            {
                TerrainGenerator.SetDetailWorld(terrain, detailMaps, x, y, i, 0);
            }

            TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndex, 1f, true);
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Texture2D mask, int sx, int sy)
        {
            base.Apply(alphaMaps, detailMaps, terrain, mask, sx, sy);

            // Each mask pixel covers half a world unit. Pixel (5, 7) with sx = 100 and sy = 200
            // clears details at (102, 203) through integer division and paints alpha at (102.5,
            // 203.5) with the red channel as weight. Pixels whose red is at or below 0.1 are
            // skipped entirely.
            for (int mX = 0; mX < mask.width; mX++)
            {
                for (int mY = 0; mY < mask.height; mY++)
                {
                    Color pixel = mask.GetPixel(mX, mY);

                    if (pixel.r > 0.1f)
                    {
                        for (int i = 0; i < detailMaps.Count; i++)
                        {
                            TerrainGenerator.SetDetailWorld(terrain, detailMaps, mX / 2 + sx, mY / 2 + sy, i, 0);
                        }

                        TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, mX / 2f + sx, mY / 2f + sy, m_TextureIndex, pixel.r, false, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places one detail prototype from a mask, with its look taken from a separate set file.
    /// </summary>
    public class TerrainMaskDetailBrush : TerrainBrush
    {
        private string m_Path;
        private string m_SetPath;

        private int m_DetailIndex;

        public TerrainMaskDetailBrush(string path, string setPath)
        {
            m_Path = path;
            m_SetPath = setPath;
        }
        public override void RegisterTextures(Terrain terrain, TerrainGenerator terrainGenerator)
        {
            base.RegisterTextures(terrain, terrainGenerator);

            // The set file holds a BinaryFormatter-serialised Hashtable. Its healthyColor and
            // dryColor entries are float arrays with at least three components, and its size and
            // noiseSpread entries are boxed floats; any other stored type makes the casts throw.
            // The returned detail index is the layer Apply writes into.
            FileStream fs = new FileStream(m_SetPath, FileMode.Open, FileAccess.Read);

            BinaryFormatter formatter = new BinaryFormatter();
            Hashtable settings = formatter.Deserialize(fs) as Hashtable;
            fs.Close();

            float[] color1 = (settings["healthyColor"] as float[]);
            float[] color2 = (settings["dryColor"] as float[]);


            m_DetailIndex = terrainGenerator.AddDetailTexture(
                m_Path,
                new Color(color1[0], color1[1], color1[2]),
                new Color(color2[0], color2[1], color2[2]),
                (float)settings["minWidth"], 
                (float)settings["maxWidth"], 
                (float)settings["minHeight"], 
                (float)settings["maxHeight"], 
                (float)settings["noiseSpread"],
                true
            );
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Texture2D mask, int sx, int sy)
        {
            base.Apply(alphaMaps, detailMaps, terrain, mask, sx, sy);

            // Unlike the splat brushes, mask pixels map one to one onto world units with no
            // halving. Red becomes a density from 0 to 255, so 1.0 gives 255 and 0.2 gives 51, and
            // zero-density pixels change nothing.
            for (int mX = 0; mX < mask.width; mX++)
            {
                for (int mY = 0; mY < mask.height; mY++)
                {
                    Color pixel = mask.GetPixel(mX, mY);
                    int detailValue = Mathf.RoundToInt(pixel.r * 255);

                    if (detailValue > 0)
                    {
                        // Every layer, this brush's own included, is zeroed first, so the density
                        // write has to follow this loop or it would be wiped.
                        for (int i = 0; i < detailMaps.Count; i++)
                        {
                            TerrainGenerator.SetDetailWorld(terrain, detailMaps, mX + sx, mY + sy, i, 0);
                        }

                        TerrainGenerator.SetDetailWorld(terrain, detailMaps, mX + sx, mY + sy, m_DetailIndex, detailValue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Paints a road texture over cells, points and masks like the mask brush, and adds a segment
    /// overload that stamps along a line.
    /// </summary>
    public class TerrainRoadBrush  : TerrainBrush
    {
        private string m_Path;

        private int m_TextureIndex;

        public TerrainRoadBrush(string path)
        {
            m_Path = path;
        }

        public override void RegisterTextures(Terrain terrain, TerrainGenerator terrainGenerator)
        {
            base.RegisterTextures(terrain, terrainGenerator);

            m_TextureIndex = terrainGenerator.AddSplotTexture(m_Path);
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Cell cell)
        {
            base.Apply(alphaMaps, detailMaps, terrain, cell);

            Bounds bounds = cell.GetBounds();
            float step = (GameController.instance.worldFacade.worldSize / (float)terrain.terrainData.alphamapResolution) * 0.5f;

            for (float x = bounds.min.x - step; x < bounds.max.x + step; x += step)
            {
                for (float y = bounds.min.z - step; y < bounds.max.z + step; y += step)
                {
                    if(cell.PointIntersection(x, y) >= 0)
                        TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndex, 1f, true);
                }
            }
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, float x, float y)
        {
            base.Apply(alphaMaps, detailMaps, terrain, x, y);

            for (int i = 0; i < detailMaps.Count; i++)
            {
                TerrainGenerator.SetDetailWorld(terrain, detailMaps, x, y, i, 0);
            }

            TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndex, 1f, true);
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Texture2D mask, int sx, int sy)
        {
            base.Apply(alphaMaps, detailMaps, terrain, mask, sx, sy);

            for(int mX = 0; mX < mask.width; mX ++)
            {
                for(int mY = 0; mY < mask.height; mY ++)
                {
                    Color pixel = mask.GetPixel(mX, mY);

                    if (pixel.r > 0.1f )
                    {
                        for (int i = 0; i < detailMaps.Count; i++)
                        {
                            TerrainGenerator.SetDetailWorld(terrain, detailMaps, mX / 2 + sx , mY / 2 + sy, i, 0);
                        }

                        TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, mX / 2f + sx, mY / 2f + sy, m_TextureIndex, pixel.r, false, true);
                    }
                }
            }
        }
        
        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Vector2 start, Vector2 end, float radius)
        {
            base.Apply(alphaMaps, detailMaps, terrain, start, end, radius);

            // Stamps are placed every 2 * radius along the segment while more than radius remains
            // to the end. From (0, 0) to (10, 0) with radius 2, the stamps land at x = 0 and x =
            // 4, and the loop stops at 8 because its distance to the end is exactly 2.
            for (Vector2 current = start; Vector2.Distance(current, end) > radius; current = Vector2.MoveTowards(current, end, radius * 2))
            {
                TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, current.x, current.y, m_TextureIndex, 1f, true, false);

                // Around each stamp centre, which has already received full weight, a square of
                // unit steps clears details and adds a weight that falls off linearly with
                // distance, for example 0.5 at half the radius.
                for (float x = current.x - radius; x < current.x + radius; x++)
                {
                    for (float y = current.y - radius; y < current.y + radius; y++)
                    {
                        for (int i = 0; i < detailMaps.Count; i++)
                        {
                            TerrainGenerator.SetDetailWorld(terrain, detailMaps, x, y, i, 0);
                        }

                        TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndex, (1 - Vector2.Distance(new Vector2(x, y), current) / radius), false, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Represents a Voronoi cell as a circle. Two circles overlap only when their centre distance
    /// is strictly below the sum of their radii, so circles that merely touch do not count.
    /// </summary>
    public class SpatialCell : ISpatialData
    {
        private Vector2 m_Position;
        private float m_Radius;

        private int[] m_Indices;

        private Cell m_Cell;

        public SpatialCell(Vector2 position, float radius, Cell cell)
        {
            m_Cell = cell;

            m_Position = position;
            m_Radius = radius;
        }
        public Vector2 GetPosition()
        {
            return m_Position;
        }

        public float GetRadius()
        {
            return m_Radius;
        }

        /// <summary>
        /// The indices are stored as given and returned unchanged by GetIndices; the caller decides
        /// their contents.
        /// </summary>
        void ISpatialData.SetupIndices(int[] indices)
        {
            m_Indices = indices;
        }

        int[] ISpatialData.GetIndices()
        {
            return m_Indices;
        }

        bool ISpatialData.IntersectsWith(Vector2 position, float radius)
        {
            return Vector2.Distance(position, m_Position) < radius + m_Radius;
        }

        bool ISpatialData.IntersectsWith(ISpatialData spatialData)
        {
            return Vector2.Distance(spatialData.GetPosition(), m_Position) < spatialData.GetRadius() + m_Radius;
        }

        /// <summary>
        /// Returns the wrapped Voronoi cell, so a spatial query result can be traced back to the
        /// cell it stands for.
        /// </summary>
        internal Cell GetCell()
        {
            return m_Cell;
        }
    }
}
