// Stand-in for Unity's LayerMask (UnityEngine): the project's layer table is fixed here.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Big", "DisabledCollision", "Enemy", "FrustumCamera", "FrustumEntity", "Grass", "Hero", "IgnoreAllLayer",
            "IgnoreEnemyLayer", "Player", "PlayerParticleCollider", "Small", "Terrain", "bullet", "destroyed", "grenade",
            "items"
        };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : System.Array.IndexOf(s_Names, layerName);
    }
}
