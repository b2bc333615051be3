/*
 * Holds a world's quad size, world size, scatter room count and ini config section, and derives
 * the full world size and its centre from them.
 */
using SydaVio.Zentevel.WorldStream;
using UnityEngine;

namespace SydaVio.Core
{
    public class WorldDefinition
    {
        public int quadSize;
        public int worldSize;
        public int scatterRoomsCount;
        public IniSectionAccessor config;

        /// <summary>
        /// The full size is quadSize times worldSize: 64 and 8 give 512, so centerVector is (256,
        /// 256); an odd full size gives a centre ending in .5.
        /// </summary>
        public int fullWorldSize
        {
            get { return this.quadSize * this.worldSize; }
        }
        public Vector2 centerVector
        {
            get { return new Vector2(this.fullWorldSize / 2.0f, this.fullWorldSize / 2.0f); }
        }

        public WorldDefinition(IniSectionAccessor worldConfig, int quadSize, int worldSize, int scatterRoomsCount)
        {
            this.quadSize = quadSize;
            this.worldSize = worldSize;
            this.scatterRoomsCount = scatterRoomsCount;

            this.config = worldConfig;
        }
    }
}
