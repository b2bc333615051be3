/*
 * Tracks the GameObjects currently spawned for one grid cell, together with its loaded state.
 * AddObject links each object back to the chunk through its SpaceChunkStorage component, and any
 * change to the list sets isDirty. SetLoaded(true) fires OnLoadComplete, which the load task does
 * after its last object, while Clear empties the list and resets the loaded state without raising
 * the event.
 */
#region

using System.Collections.Generic;
using SydaVio.Zentevel.WorldStream.Utils;
using UnityEngine;

#endregion

namespace SydaVio.Zentevel.WorldStream.Grid
{
    /// <summary>
    ///     Класс представляюзий чанк. В чанке хранятся GameObject'ы уже загруженные на сцену
    /// </summary>
    public class SpaceChunk
    {
        // Позиция чанка
        public IntVector3 position;

        // Было ли уже отрендерено
        private bool _isLoaded;

        private List<GameObject> _objects = new List<GameObject>();

        // Обновился ли список объектов
        public bool isDirty = false;

        /// <summary>
        /// Returns the live list, not a copy; the unload task iterates this same list.
        /// </summary>
        public List<GameObject> objects => _objects;

        public delegate void LoadCompleteHandler();
        public event LoadCompleteHandler OnLoadComplete;


        public SpaceChunk(IntVector3 pos)
        {
            position = pos;
            // A new positioned chunk starts dirty.
            isDirty = true;
        }

        public SpaceChunk()
        {
        }

        public void AddObject(GameObject obj)
        {
            // The object must carry a SpaceChunkStorage component, since it is dereferenced
            // without a check.
            var chunkStorage = obj.GetComponent<SpaceChunkStorage>();
            chunkStorage.currentChunk = this;
            _objects.Add(obj);
            // Список обновился
            isDirty = true;
        }

        public void RemoveObject(GameObject obj)
        {
            _objects.Remove(obj);
            // Список обновился
            isDirty = true;
        }

        public void Clear()
        {
            _objects.Clear();
            _isLoaded = false;
        }

        public void SetLoaded(bool flag)
        {
            _isLoaded = flag;
            if (flag)
            {
                OnLoadComplete?.Invoke();
            }
        }

        public bool IsLoaded()
        {
            return _isLoaded;
        }
    }
}
