#region

using UnityEngine;

#endregion

namespace SydaVio.Zentevel.WorldStream.Grid
{
    /// <summary>
    ///     Вспомогательный класс для связывания объекта с чанком, в котором он лежит. Класс вешается на объект автоматом
    ///     контроллером StreamController.
    /// </summary>
    public class SpaceChunkStorage : MonoBehaviour
    {
        /// <summary>
        /// Set by SpaceChunk.AddObject. RemoveObject does not reset it.
        /// </summary>
        public SpaceChunk currentChunk;
    }
}
