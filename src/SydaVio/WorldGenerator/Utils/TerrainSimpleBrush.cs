/*
 * Paints one splat texture onto terrain alpha maps and can also clear detail layers, using
 * settings read from an INI file. RegisterTextures must run before any Apply overload, because it
 * loads the noise texture and gets the texture index that every Apply writes with. Apply comes in
 * four shapes: a circle around a point, a Voronoi cell, a single point and a mask image. The cell
 * and point forms read a red-channel noise texture to leave some spots unpainted. Each override
 * calls the base implementation first and then writes through TerrainGenerator's static helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.UI;
using SydaVio.Zentevel.WorldStream.Grid;
using Random = UnityEngine.Random;

namespace SydaVio.WorldGenerator.Utils
{
    public class TerrainSimpleBrush : TerrainBrush
    {
        /// <summary>
        /// INI file path, which is only resolved through PathUtils when RegisterTextures runs.
        /// </summary>
        private string m_Path;
        private Texture2D m_NoiseTexture;
        /// <summary>
        /// World units covered by one texture width when sampling the noise; the INI default is 10.
        /// </summary>
        private float m_NoiseScale;
        private int m_TextureIndex;
        private string m_BorderTexture;
        private float m_BorderRadius;
        /// <summary>
        /// Set only when borderradius is positive; otherwise it keeps the default of zero.
        /// </summary>
        private int m_BorderIndex;
        private bool m_ClearDetails;

        public TerrainSimpleBrush(string path)
        {
            m_Path = path;
        }
        
        public override void RegisterTextures(Terrain terrain, TerrainGenerator terrainGenerator)
        {
            base.RegisterTextures(terrain, terrainGenerator);
            IniDataAcessor dataAcessor = new IniDataAcessor(new IniParser.FileIniDataParser().ReadFile(PathUtils.GetPath(m_Path)));
            m_NoiseTexture = GameFacadeSingleton.Instance.textureDatabase.GetTexture(dataAcessor.GetString("global", "noise", ""), TextureFormat.ARGB32, true, true, true, -1);
            m_NoiseScale = dataAcessor.GetFloat("global", "scale", 10f);
            // AddSplotTexture returns the alpha-map layer index that all Apply overloads write
            // into.
            m_TextureIndex = terrainGenerator.AddSplotTexture(dataAcessor.GetString("global", "tex", ""));
            m_BorderTexture = dataAcessor.GetString("global", "border", "");
            m_BorderRadius = dataAcessor.GetFloat("global", "borderradius", 0f);
            m_ClearDetails = dataAcessor.GetBool("global", "clear_details", false);
            // The border texture is registered as an extra layer only when the radius is positive.
            if (m_BorderRadius > 0)
            {
                m_BorderIndex = terrainGenerator.AddSplotTexture(m_BorderTexture);
            }
        }
        
        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, float sx, float sy, float radius)
        {
            base.Apply(alphaMaps, detailMaps, terrain, sx, sy, radius);
            // This circle overload paints no texture. When clear_details is set, it only zeroes
            // every detail layer inside the circle.
            if (m_ClearDetails)
            {
                // Steps one unit at a time over the square around the centre and keeps points
                // closer than radius. For example, sx = 10 and radius = 2 visits i = 8, 9, 10 and
                // 11.
                for (float i = sx - radius; i < sx + radius; i++)
                {
                    for (float j = sy - radius; j < sy + radius; j++)
                    {
                        float dist = Vector2.Distance(new Vector2(i, j), new Vector2(sx, sy));
                        if (dist < radius)
                        {
                            for (int t = 0; t < detailMaps.Count; t++)
                            {
                                TerrainGenerator.SetDetailWorld(terrain, detailMaps, i, j, t, 0);
                            }
                        }
                    }
                }
            }
        }
        
        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, UnityEngine.Terrain terrain, Voronoi.Cell cell)
        {
            base.Apply(alphaMaps, detailMaps, terrain, cell);
            UnityEngine.Bounds bound = cell.GetBounds();
            // r is half an alphamap texel in world units; for example, worldSize 1024 at
            // resolution 512 gives 1. Stepping by r samples each texel about twice per axis, and
            // the loops run r beyond the cell bounds on every side.
            float r = SydaVio.Core.GameController.instance.worldFacade.worldSize / (float)terrain.terrainData.alphamapResolution * 0.5f;

            for (float i = bound.min.x - r; i < bound.max.x + r; i += r)
            {
                for (float j = bound.min.z - r; j < bound.max.z + r; j += r)
                {
                    // Points for which the cell reports a negative intersection value are skipped,
                    // so only points the cell accepts get painted.
                    if (cell.PointIntersection(i, j) < 0)
                    {
                        continue;
                    }
                    
                    if (m_NoiseTexture != null)
                    {
                        Color color = m_NoiseTexture.GetPixelBilinear(i / m_NoiseScale,  j / m_NoiseScale);
                        // index is 1 when red is at most 0.5. For example, r = 0.3 tests 0.3 >
                        // 0.7, which is false, so the point is painted, while r = 0.8 leaves it
                        // untouched.
                        int index = color.r > 1 - color.r ? 0 : 1;
                        if (index > 0)
                        {
                            TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, i, j, m_TextureIndex, 1f);
                        }
                    }
                    else
                    {                        
                        // Without a noise texture, every accepted point is painted at full
                        // strength.
                        TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, i, j, m_TextureIndex, 1f);
                    }
                }
            }
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, UnityEngine.Terrain terrain, float x, float y)
        {
            base.Apply(alphaMaps, detailMaps, terrain, x, y);
            // Uses the same red-channel threshold as the cell overload, and details are cleared
            // only at points that also get painted.
            if (m_NoiseTexture != null)
            {
                Color color = m_NoiseTexture.GetPixelBilinear(x / m_NoiseScale,  y / m_NoiseScale);
                int index = color.r > 1 - color.r ? 0 : 1;
                if (index > 0)
                {
                    if (m_ClearDetails)
                    {
                        for (int t = 0; t < detailMaps.Count; t++)
                        {
                            TerrainGenerator.SetDetailWorld(terrain, detailMaps, x, y, t, 0);
                        }
                    }

                    TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndex, 1f);
                }
            }
            else
            {
                if (m_ClearDetails)
                {
                    for (int t = 0; t < detailMaps.Count; t++)
                    {
                        TerrainGenerator.SetDetailWorld(terrain, detailMaps, x, y, t, 0);
                    }
                }
                TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndex, 1f);
            }
        }
        
           
        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Texture2D mask, int sx, int sy)
        {
            base.Apply(alphaMaps, detailMaps, terrain, mask, sx, sy);
            // Mask pixel (i, j) lands at (i + sx, j + sy), and the whole mask is read one pixel at
            // a time with GetPixel.
            for (int i = 0; i < mask.width; i++)
            {
                for (int j = 0; j < mask.height; j++)
                {                                    
                    Color color = mask.GetPixel(i, j);
                    // Pixels with red above 0.1 clear every detail layer whatever clear_details
                    // says. They paint with the red value as strength, so the mask shades the
                    // blend.
                    if (color.r > 0.1f)
                    {
                        for (int t = 0; t < detailMaps.Count; t++)
                        {
                            TerrainGenerator.SetDetailWorld(terrain, detailMaps, i + sx, j + sy, t, 0);
                        }
                        TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, i + sx, j + sy, m_TextureIndex, color.r, false,  true);
                    }
                }
            }
        }
    }
}
