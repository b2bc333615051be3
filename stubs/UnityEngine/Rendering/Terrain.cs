// Stand-in for Unity's Terrain (UnityEngine): render settings as state; heights come from its TerrainData.
namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public enum MaterialType { BuiltInStandard = 0, BuiltInLegacyDiffuse = 1, BuiltInLegacySpecular = 2, Custom = 3 }

        public TerrainData terrainData { get; set; }
        public float basemapDistance { get; set; } = 1000f;
        public float detailObjectDistance { get; set; } = 80f;
        public bool castShadows { get; set; } = true;
        public bool drawTreesAndFoliage { get; set; } = true;
        public MaterialType materialType { get; set; }
        public Material materialTemplate { get; set; }

        // The first enabled terrain in an active object.
        public static Terrain activeTerrain
        {
            get
            {
                foreach (Terrain t in FindObjectsOfType<Terrain>()) if (t.isActiveAndEnabled) return t;
                return null;
            }
        }

        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            GameObject go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = assignTerrain;
            go.AddComponent<TerrainCollider>();
            return go;
        }

        public Vector3 GetPosition() { return transform.position; }

        // Height of the terrain surface under worldPosition, relative to the terrain's own position.
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 local = worldPosition - GetPosition();
            Vector3 s = terrainData.size;
            return terrainData.GetInterpolatedHeight(local.x / s.x, local.z / s.z);
        }

        public void Flush() { }
    }
}
