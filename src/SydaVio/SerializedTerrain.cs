/*
 * Captures a TerrainData's full heightmap, its splat alphamaps and one detail layer per detail
 * prototype into arrays. It writes them to a compressed binary file through BinarySerializer and
 * reads them back to copy onto a terrain. SetTerrainData writes each array from the origin corner
 * at its captured size.
 */
using System;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio
{
    // A generated terrain's heights, splat alphamaps and detail layers, saved with a world and put back on load.
    [Serializable]
    public class SerializedTerrain
    {
        private float[,] m_Heights;
        private float[,,] m_Alphamaps;
        private int[][,] m_Details;

        public SerializedTerrain(TerrainData terrainData)
        {
            m_Heights = terrainData.GetHeights(0, 0, terrainData.heightmapWidth, terrainData.heightmapHeight);
            m_Alphamaps = terrainData.GetAlphamaps(0, 0, terrainData.alphamapWidth, terrainData.alphamapHeight);
            m_Details = new int[terrainData.detailPrototypes.Length][,];
            for (int i = 0; i < m_Details.Length; i++)
            {
                m_Details[i] = terrainData.GetDetailLayer(0, 0, terrainData.detailWidth, terrainData.detailHeight, i);
            }
        }

        public void SetTerrainData(TerrainData terrainData)
        {
            terrainData.SetHeights(0, 0, m_Heights);
            terrainData.SetAlphamaps(0, 0, m_Alphamaps);
            // Only layers present both in the saved data and among the target's prototypes are
            // written, so extra saved layers are dropped.
            for (int i = 0; i < m_Details.Length && i < terrainData.detailPrototypes.Length; i++)
            {
                terrainData.SetDetailLayer(0, 0, i, m_Details[i]);
            }
        }

        public static void SaveTerrain(string path, SerializedTerrain terrain)
        {
            BinarySerializer.SerializeCompressed(path, terrain);
        }

        public static SerializedTerrain LoadTerrain(string path)
        {
            // The as cast gives null when the file holds an object of another type.
            return BinarySerializer.DeserializeCompressed(path) as SerializedTerrain;
        }
    }
}
