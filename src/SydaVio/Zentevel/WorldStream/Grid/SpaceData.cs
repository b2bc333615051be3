/*
 * Holds the serializable records of one grid cell as a list of storages. Load tasks read the list,
 * and unload tasks clear it and refill it from the live objects.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace SydaVio.Zentevel.WorldStream.Grid
{
    /// <summary>
    ///     Класс представляющий данные сетки. Хранит список хранилищь.
    /// </summary>
    [Serializable]
    public class SpaceData
    {
        // Список всех хранилищь
        public List<ISpaceStorage> storages = new List<ISpaceStorage>();

        public void AddStorage(ISpaceStorage storage)
        {
            storages.Add(storage);
        }

        public void RemoveStorage(ISpaceStorage storage)
        {
            // List.Remove drops only the first matching entry.
            storages.Remove(storage);
        }

        public void Clear()
        {
            storages.Clear();
        }
    }
}
