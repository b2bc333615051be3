using System.Collections;

namespace SydaVio.Core
{
    // The saved state a world is loaded from: player.dat and the world's data.dat (null for a new world).
    public class WorldSaveData
    {
        /// <summary>
        /// Loader tasks treat non-null playerData as a saved world; worldData may be null even
        /// then.
        /// </summary>
        public Hashtable playerData;
        public Hashtable worldData;
    }
}
