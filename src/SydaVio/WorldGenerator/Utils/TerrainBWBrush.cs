/*
 * Paints one terrain brush described by an INI file. RegisterTextures reads the file, registers
 * its splat and detail textures with the TerrainGenerator and keeps the layer indices it gets
 * back. The two Apply overloads then use those indices to write weights and detail counts into
 * alpha and detail arrays owned by the caller, so RegisterTextures must run first. At each sampled
 * point one noise texture blends two base textures. Detail layers are gated by their own noise and
 * by which base texture dominates, and overlay textures replace the blend wherever their noise
 * reaches a threshold.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IniParser;
using SydaVio.Core;
using SydaVio.WorldGenerator.Containers;
using SydaVio.WorldGenerator.Utils;
using Voronoi;


namespace SydaVio.WorldGenerator.Utils
{
    /// <summary>
    /// Кисть ландшафта: смешивает две текстуры по шуму, накладывает дополнительные текстуры и растительность.
    /// </summary>
    public class TerrainBWBrush : TerrainBrush
    {
        /// <summary>
        /// Path of the INI description; it is only resolved and read when RegisterTextures runs.
        /// </summary>
        private string m_Path;
        private Texture2D m_NoiseTexture;
        private float m_NoiseScale;
        /// <summary>
        /// Splat layer indices of the base pair; Apply reads entries 0 and 1, so the global tex
        /// list needs at least two names.
        /// </summary>
        private List<int> m_TextureIndices;

        /// <summary>
        /// Detail layer indices, parallel to the detail arrays below; every array indexed by d in
        /// Apply must have at least as many entries as m_DetailNoises.
        /// </summary>
        private List<int> m_DetailsIndices;
        private Texture2D[] m_DetailNoises;
        private float[] m_DetailMinWidths;
        private float[] m_DetailMaxWidths;
        private float[] m_DetailMinHeights;
        private float[] m_DetailMaxHeights;
        private float[] m_DetailNoiseSpreads;
        private float[] m_DetailNoiseOffsets;
        private Color[] m_DetailDryColors;
        private Color[] m_DetailHealthColors;
        private float[] m_DetailNoiseScales;
        /// <summary>
        /// Per detail layer, which base texture must dominate for it to grow: 0 or 1 is matched
        /// against the computed channel, and -1 grows on both.
        /// </summary>
        private int[] m_DetailChannels;
        private float[] m_DetailCounts;

        /// <summary>
        /// Overlay layers: where a channel noise's red value reaches its threshold, the matching
        /// texture takes the whole texel.
        /// </summary>
        private Texture2D[] m_ChannelNoises;
        private float[] m_ChannelScales;
        private float[] m_ChannelThresholds;
        private int[] m_ChannelIndices;
        private float[] m_ChannelNoiseOffsets;

        private string m_BorderTexture;
        private float m_BorderRadius;
        /// <summary>
        /// Assigned only when borderradius is positive; otherwise it keeps its default of 0.
        /// </summary>
        private int m_BorderIndex;

        public TerrainBWBrush(string path)
        {
            m_Path = path;
        }

        public override void RegisterTextures(Terrain terrain, TerrainGenerator terrainGenerator)
        {
            base.RegisterTextures(terrain, terrainGenerator);

            IniDataAcessor data = new IniDataAcessor(new FileIniDataParser().ReadFile(PathUtils.GetPath(m_Path)));
            m_NoiseTexture = GameFacadeSingleton.Instance.textureDatabase.GetTexture(data.GetString("global", "noise", ""), TextureFormat.ARGB32, true, true, true, -1);
            m_NoiseScale = data.GetFloat("global", "scale", 10);
            m_TextureIndices = new List<int>();
            string[] tex = data.GetStringArray("global", "tex");
            for (int i = 0; i < tex.Length; i++)
            {
                // AddSplotTexture returns the existing index for a repeated path, so brushes
                // naming the same texture share one layer.
                m_TextureIndices.Add(terrainGenerator.AddSplotTexture(tex[i]));
            }
            m_DetailsIndices = new List<int>();
            string[] dtex = data.GetStringArray("detail", "tex");
            m_DetailNoises = data.GetStringArray("detail", "noise").Select(x => GameController.instance.gameFacadeInstance.textureDatabase.GetTexture(x, TextureFormat.ARGB32, true, true, true, 256)).ToArray();
            m_DetailMinWidths = data.GetFloatArray("detail", "minwidth");
            m_DetailMaxWidths = data.GetFloatArray("detail", "maxwidth");
            m_DetailMinHeights = data.GetFloatArray("detail", "minheight");
            m_DetailMaxHeights = data.GetFloatArray("detail", "maxheight");
            m_DetailNoiseSpreads = data.GetFloatArray("detail", "noisespread");
            m_DetailNoiseOffsets = data.GetFloatArray("detail", "noise_offset");
            m_DetailDryColors = data.GetOneStringColorArray("detail", "dry");
            m_DetailHealthColors = data.GetOneStringColorArray("detail", "health");
            m_DetailChannels = data.GetIntArray("detail", "channel");
            // The loop count comes from the tex list, but every other detail array is indexed by
            // the same i, so each needs at least dtex.Length entries.
            for (int i = 0; i < dtex.Length; i++)
            {
                m_DetailsIndices.Add(terrainGenerator.AddDetailTexture(dtex[i], m_DetailHealthColors[i], m_DetailDryColors[i], m_DetailMinWidths[i], m_DetailMaxWidths[i], m_DetailMinHeights[i], m_DetailMaxHeights[i], m_DetailNoiseSpreads[i]));
            }
            m_DetailNoiseScales = data.GetFloatArray("detail", "scale");
            m_DetailCounts = data.GetFloatArray("detail", "count");

            m_ChannelNoises = data.GetStringArray("channel", "noise").Select(x => GameController.instance.gameFacadeInstance.textureDatabase.GetTexture(x, TextureFormat.ARGB32, true, false, false, -1)).ToArray();
            m_ChannelScales = data.GetFloatArray("channel", "scale");
            m_ChannelThresholds = data.GetFloatArray("channel", "threshold");
            m_ChannelIndices = data.GetStringArray("channel", "tex").Select(x => terrainGenerator.AddSplotTexture(x)).ToArray();
            m_ChannelNoiseOffsets = data.GetFloatArray("channel", "noise_offset");

            m_BorderTexture = data.GetString("global", "border", "");
            m_BorderRadius = data.GetFloat("global", "borderradius", 0f);
            if (m_BorderRadius > 0) m_BorderIndex = terrainGenerator.AddSplotTexture(m_BorderTexture);
        }

        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, Voronoi.Cell cell)
        {
            base.Apply(alphaMaps, detailMaps, terrain, cell);

            Bounds bounds = cell.GetBounds();
            // The step is 0.9 of one alphamap texel in world units, so the walk never skips a
            // texel. With a world size of 500 the alphamap is 256 wide and the step is 500 / 256 ×
            // 0.9 ≈ 1.76. The bounds are widened by one step on each side to reach texels the cell
            // only partly covers.
            float deltaStep = (GameController.instance.worldFacade.worldSize / (float)terrain.terrainData.alphamapResolution) * 0.9f;

            // Перебираем все точки ландшафта, которые лежат внутри ячейки.
            for (float x = bounds.min.x - deltaStep; x < bounds.max.x + deltaStep; x += deltaStep)
                for (float y = bounds.min.z - deltaStep; y < bounds.max.z + deltaStep; y += deltaStep)
                {
                    if (cell.PointIntersection(x, y) >= 0)
                    {
                        // Dividing by the scale stretches the noise, so one texture span covers
                        // m_NoiseScale world units.
                        Color noise = m_NoiseTexture.GetPixelBilinear(x / m_NoiseScale, y / m_NoiseScale);
                        // Channel is 0 when red exceeds 0.5, meaning the first texture dominates,
                        // and 1 otherwise; at exactly 0.5 it is 1.
                        int channel = noise.r > 1.0f - noise.r ? 0 : 1;
                        // The first write zeroes every other layer at the texel, and the second
                        // sets the complement without clearing, so the pair sums to 1. Red 0.7
                        // gives weights 0.7 and 0.3 with channel 0.
                        TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndices[0], noise.r, true, false);
                        TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndices[1], 1 - noise.r, false, false);


                        for (int d = 0; d < m_DetailNoises.Length; d++)
                        {
                            Color detailPixel = m_DetailNoises[d].GetPixelBilinear(x / m_DetailNoiseScales[d] + m_DetailNoiseOffsets[d], y / m_DetailNoiseScales[d] + m_DetailNoiseOffsets[d]);
                            // Red is scaled to 0..15 and then by the layer's count. Red 0.4 with
                            // count 1 gives round(6.0) = 6, and anything that rounds to 0 leaves
                            // the detail cell untouched.
                            int detailCount = Mathf.RoundToInt(detailPixel.r * 15 * m_DetailCounts[d]);
                            if (detailCount > 0 && (channel == m_DetailChannels[d] || m_DetailChannels[d] == -1))
                                TerrainGenerator.SetDetailWorld(terrain, detailMaps, x, y, m_DetailsIndices[d], detailCount);
                        }

                        // Runs after the base blend, so an overlay that passes its threshold
                        // replaces the blend entirely, and a later overlay replaces an earlier one
                        // at the same texel.
                        for (int c = 0; c < m_ChannelIndices.Length; c++)
                        {
                            if (m_ChannelNoises[c].GetPixelBilinear(x / m_ChannelScales[c] + m_ChannelNoiseOffsets[c], y / m_ChannelScales[c] + m_ChannelNoiseOffsets[c]).r >= m_ChannelThresholds[c])
                                TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_ChannelIndices[c], 1f, true, false);
                        }
                    }
                }
        }

        /// <summary>
        /// Same painting as the cell overload, applied to a single world point with no cell test
        /// and no bounds walk.
        /// </summary>
        public override void Apply(float[,,] alphaMaps, List<int[,]> detailMaps, Terrain terrain, float x, float y)
        {
            base.Apply(alphaMaps, detailMaps, terrain, x, y);
            Color noise = m_NoiseTexture.GetPixelBilinear(x / m_NoiseScale, y / m_NoiseScale);
            int channel = noise.r > 1.0f - noise.r ? 0 : 1;
            TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndices[0], noise.r, true, false);
            TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_TextureIndices[1], 1 - noise.r, false, false);

            for (int d = 0; d < m_DetailNoises.Length; d++)
            {
                Color detailPixel = m_DetailNoises[d].GetPixelBilinear(x / m_DetailNoiseScales[d] + m_DetailNoiseOffsets[d], y / m_DetailNoiseScales[d] + m_DetailNoiseOffsets[d]);
                int detailCount = Mathf.RoundToInt(detailPixel.r * 15 * m_DetailCounts[d]);
                if (detailCount > 0 && (channel == m_DetailChannels[d] || m_DetailChannels[d] == -1))
                    TerrainGenerator.SetDetailWorld(terrain, detailMaps, x, y, m_DetailsIndices[d], detailCount);
            }

            for (int c = 0; c < m_ChannelIndices.Length; c++)
            {
                if (m_ChannelNoises[c].GetPixelBilinear(x / m_ChannelScales[c] + m_ChannelNoiseOffsets[c], y / m_ChannelScales[c] + m_ChannelNoiseOffsets[c]).r >= m_ChannelThresholds[c])
                    TerrainGenerator.SetTerrainTexAlphaWorld(terrain, alphaMaps, x, y, m_ChannelIndices[c], 1f, true, false);
            }
        }
    }
}
