using UnityEngine;

namespace goliath.core.databases
{
    // How a terrain splat texture is laid: tile size and offset in world units, metallic; Unity's splat defaults.
    public class TerrainTextureOptions
    {
        /// <summary>
        /// One repeat of the texture spans 15 by 15 world units.
        /// </summary>
        public Vector2 size = new Vector2(15f, 15f);
        public Vector2 offset = Vector2.zero;
        public float metallic;
    }
}
