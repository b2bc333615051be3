// Stand-in for Unity's TerrainData (UnityEngine): heights, splat alphamaps and detail layers held for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        float[,] heights = new float[33, 33];
        float[,,] alphas = new float[16, 16, 1];
        readonly List<int[,]> details = new List<int[,]>();
        SplatPrototype[] splats = new SplatPrototype[0];
        DetailPrototype[] detailProts = new DetailPrototype[0];

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
        public int baseMapResolution { get; set; } = 1024;
        public float wavingGrassAmount { get; set; } = 0.5f;

        // Unity keeps the heightmap at 2^n + 1 samples a side (33..4097) and clears it on a change.
        public int heightmapResolution
        {
            get { return heights.GetLength(0); }
            set
            {
                int v = Math.Clamp(value - 1, 32, 4096), lo = 1 << System.Numerics.BitOperations.Log2((uint)v), r = (v - lo < lo * 2 - v ? lo : lo * 2) + 1;
                heights = new float[r, r];
            }
        }
        public int heightmapWidth { get { return heightmapResolution; } }
        public int heightmapHeight { get { return heightmapResolution; } }

        // Heights are normalised 0..1, indexed [y, x] as Unity's are.
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            // A region past the heightmap's edge throws IndexOutOfRangeException from the array
            // here, whereas Unity checks the region first and throws ArgumentException.
            float[,] r = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) r[y, x] = heights[yBase + y, xBase + x];
            return r;
        }

        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            for (int y = 0; y < values.GetLength(0); y++)
                for (int x = 0; x < values.GetLength(1); x++) heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
        }

        // World-unit height at normalised (x, y) across the terrain, bilinear between samples.
        public float GetInterpolatedHeight(float x, float y)
        {
            int r = heightmapResolution - 1;
            float fx = Mathf.Clamp01(x) * r, fy = Mathf.Clamp01(y) * r;
            int x0 = Math.Min((int)fx, r - 1), y0 = Math.Min((int)fy, r - 1);
            float tx = fx - x0, ty = fy - y0;
            float a = Mathf.Lerp(heights[y0, x0], heights[y0, x0 + 1], tx);
            float b = Mathf.Lerp(heights[y0 + 1, x0], heights[y0 + 1, x0 + 1], tx);
            return Mathf.Lerp(a, b, ty) * size.y;
        }

        public int alphamapResolution
        {
            get { return alphas.GetLength(0); }
            set { int r = Math.Clamp(value, 16, 2048); alphas = NewAlphas(r, alphas.GetLength(2)); }
        }
        public int alphamapWidth { get { return alphamapResolution; } }
        public int alphamapHeight { get { return alphamapResolution; } }

        // A fresh alphamap is all first layer, as in Unity.
        static float[,,] NewAlphas(int res, int layers)
        {
            float[,,] a = new float[res, res, Math.Max(1, layers)];
            for (int y = 0; y < res; y++)
                for (int x = 0; x < res; x++) a[y, x, 0] = 1f;
            return a;
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int layers = alphas.GetLength(2);
            float[,,] r = new float[height, width, layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < layers; l++) r[j, i, l] = alphas[y + j, x + i, l];
            return r;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int layers = Math.Min(map.GetLength(2), alphas.GetLength(2));
            for (int j = 0; j < map.GetLength(0); j++)
                for (int i = 0; i < map.GetLength(1); i++)
                    for (int l = 0; l < layers; l++) alphas[y + j, x + i, l] = map[j, i, l];
        }

        public SplatPrototype[] splatPrototypes
        {
            get { return (SplatPrototype[])splats.Clone(); }
            set
            {
                splats = value == null ? new SplatPrototype[0] : (SplatPrototype[])value.Clone();
                if (splats.Length != alphas.GetLength(2)) alphas = NewAlphas(alphas.GetLength(0), splats.Length);
            }
        }

        public int detailResolution { get; private set; }
        public int detailWidth { get { return detailResolution; } }
        public int detailHeight { get { return detailResolution; } }

        /// <summary>
        /// resolutionPerPatch is ignored here, whereas Unity uses it to set the size of the detail
        /// patches.
        /// </summary>
        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            this.detailResolution = Math.Clamp(detailResolution, 0, 4048);
            for (int i = 0; i < details.Count; i++) details[i] = new int[this.detailResolution, this.detailResolution];
        }

        public DetailPrototype[] detailPrototypes
        {
            get { return (DetailPrototype[])detailProts.Clone(); }
            set
            {
                detailProts = value == null ? new DetailPrototype[0] : (DetailPrototype[])value.Clone();
                while (details.Count < detailProts.Length) details.Add(new int[detailResolution, detailResolution]);
                details.RemoveRange(detailProts.Length, details.Count - detailProts.Length);
            }
        }

        // Detail densities, indexed [y, x].
        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            int[,] r = new int[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) r[y, x] = details[layer][yBase + y, xBase + x];
            return r;
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] map)
        {
            for (int y = 0; y < map.GetLength(0); y++)
                for (int x = 0; x < map.GetLength(1); x++) details[layer][yBase + y, xBase + x] = map[y, x];
        }
    }
}
