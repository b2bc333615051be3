/*
 * Spawns the saved objects of one chunk a single storage at a time, for a caller that calls
 * Process repeatedly until it returns true. Each call passes one storage to the load callback and
 * adds the returned object to the chunk. When the list is exhausted, or there is no data, it marks
 * the chunk loaded, which fires OnLoadComplete. IsOpposite reports an unload task for the same
 * chunk.
 */
#region

using SydaVio.Zentevel.WorldStream.Grid;

#endregion

namespace SydaVio.Zentevel.WorldStream.Loader
{
    /// <summary>
    ///     Класс задачи на загрузку чанка
    /// </summary>
    internal class SpaceLoaderTaskLoad : ISpaceLoaderTask
    {
        private SpaceChunk spaceChunk;
        private SpaceData spaceData;
        private StreamController.StreamLoadCallback _loadCallback;
        private StreamController controller;


        private int _currentObjectIdx;

        public SpaceLoaderTaskLoad(StreamController sController, StreamController.StreamLoadCallback loadCallback,
            SpaceChunk spaceChunk, SpaceData spaceData)
        {
            controller = sController;
            this.spaceChunk = spaceChunk;
            _loadCallback = loadCallback;
            this.spaceData = spaceData;
        }

        public SpaceChunk GetChunk()
        {
            return spaceChunk;
        }

        /// <summary>
        ///     Этот метод будет вызываться до того момента, как вернётся true,
        ///     желательно выполнять тяжёлые операции без "однопоточного перемалывания" инструкций
        /// </summary>
        /// <returns>Возвращает true, если процесс завершён</returns>
        public bool Process()
        {
            // No data or nothing left marks the chunk loaded at once; a call after completion
            // fires OnLoadComplete again.
            if (spaceData == null || _currentObjectIdx >= spaceData.storages.Count)
            {
                spaceChunk.SetLoaded(true);
                return true;
            }
            var storage = spaceData.storages[_currentObjectIdx];
            var flag = false;
            try
            {
                // The callback may return null, in which case nothing is added to the chunk.
                var obj = _loadCallback(storage, spaceChunk);
                if (obj != null)
                {
                    spaceChunk.AddObject(obj);
                }
            }
            catch (System.Exception e)
            {
                // A failing storage is logged and skipped, because the index still advances and
                // loading is not stalled.
                UnityEngine.Debug.LogError(e.Message);
                UnityEngine.Debug.LogError(e.StackTrace);
            }
            _currentObjectIdx++;
            // E.g. three storages: the calls return false, false and true, and the third marks the
            // chunk loaded.
            flag = _currentObjectIdx >= spaceData.storages.Count;
            // Если загрузка объектов чанка завершена
            if (flag)
            {
                spaceChunk.SetLoaded(true);
            }
            return flag;
        }


        public bool IsOpposite(ISpaceLoaderTask task)
        {
            if (task is SpaceLoaderTaskUnload)
            {
                var unloadTask = task as SpaceLoaderTaskUnload;
                if (unloadTask.GetChunk() == spaceChunk)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
