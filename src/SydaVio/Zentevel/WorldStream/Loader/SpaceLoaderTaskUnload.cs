/*
 * Saves and despawns one chunk's live objects, one per Process call, until Process returns true.
 * The first call clears the cell's SpaceData so that it is rebuilt only from the current objects.
 * Each object is turned into a storage by the save callback, added to the data, sent
 * "OnChunkDestroyed" and registered with the stream by GUID. After the last object it clears the
 * chunk's list and releases the chunk through the stream. IsOpposite reports a load task for the
 * same chunk.
 */
#region

using System.Collections.Generic;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

#endregion

namespace SydaVio.Zentevel.WorldStream.Loader
{
    /// <summary>
    ///     Класс задачи на выгрузку чанка
    /// </summary>
    internal class SpaceLoaderTaskUnload : ISpaceLoaderTask
    {
        private SpaceChunk spaceChunk;
        private SpaceData spaceData;
        private StreamController.StreamSaveCallback _saveCallback;
        private StreamController _stream;
        private List<GameObject> _listOfObjects;

        private int _currentObjectIdx;

        public SpaceLoaderTaskUnload(StreamController stream, StreamController.StreamSaveCallback saveCallback,
            SpaceChunk spaceChunk, SpaceData spaceData)
        {
            this.spaceChunk = spaceChunk;
            this.spaceData = spaceData;
            _saveCallback = saveCallback;
            // The chunk's own list, not a copy, so the count is read again on every call.
            _listOfObjects = spaceChunk.objects;
            _currentObjectIdx = 0;
            _stream = stream;
        }

        public SpaceChunk GetChunk()
        {
            return spaceChunk;
        }

        /// <summary>
        ///     Этот метод будет вызываться до того момента, как вернётся true,
        ///     желательно выполнять тяжёлые операции без однопоточного перемалывания инструкций
        /// </summary>
        /// <returns>Возвращает true, если процесс завершён</returns>
        public bool Process()
        {
            // An empty chunk clears its cell data and is released at once; with no data and
            // objects present it just returns true.
            if (spaceData == null || _listOfObjects.Count <= _currentObjectIdx)
            {
                spaceData?.Clear();
                if (_listOfObjects.Count <= _currentObjectIdx)
                {
                    _stream.ReleaseChunk(spaceChunk);
                }
                return true;
            }
            if (_currentObjectIdx == 0)
            {
                spaceData.Clear();
            }
            var tempObj = _listOfObjects[_currentObjectIdx].gameObject;
            var flag = false;
            if (tempObj != null)
            {
                if (spaceChunk.objects.IndexOf(tempObj) > -1)
                {
                    var tempSpaceStorage = _saveCallback(tempObj);
                    spaceData.AddStorage(tempSpaceStorage);
                    tempObj.SendMessage("OnChunkDestroyed", SendMessageOptions.DontRequireReceiver);
                    // A storage that is not a SpaceStorage reaches AddHash as null because of the
                    // "as" cast.
                    _stream.AddHash(tempSpaceStorage.GetGUID(), tempSpaceStorage as SpaceStorage);
                }
            }
            _currentObjectIdx++;
            flag = _currentObjectIdx >= _listOfObjects.Count;
            if (flag)
            {
                // Emptied only after all objects are saved; ReleaseChunk then hands the chunk back
                // to the stream.
                spaceChunk.objects.Clear();
                _stream.ReleaseChunk(spaceChunk);
            }
            return flag;
        }

        public bool IsOpposite(ISpaceLoaderTask task)
        {
            if (task is SpaceLoaderTaskLoad)
            {
                var loadingTask = task as SpaceLoaderTaskLoad;
                if (loadingTask.GetChunk() == spaceChunk)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
