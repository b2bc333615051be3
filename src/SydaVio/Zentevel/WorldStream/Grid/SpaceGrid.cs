#region

using SydaVio.Zentevel.WorldStream.Utils;

#endregion

namespace SydaVio.Zentevel.WorldStream.Grid
{
    /// <summary>
    ///     Класс представляющий сетку данных. Данные представлены типом SpaceData
    /// </summary>
    [System.Serializable]
    public class SpaceGrid
    {
        private SpaceDataMap _map;
        private StreamController _stream;

        /// <summary>
        /// Only the y = 0 layer is created up front for every x and z. Example: width 4 and depth 3
        /// give 12 cells; other layers are created on demand.
        /// </summary>
        public SpaceGrid(StreamController stream, int width, int height, int depth)
        {
            _map = new SpaceDataMap(width, height, depth);
            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < depth; j++)
                {
                    GetOrCreateSpaceData(i, 0, j);
                }
            }
            _stream = stream;
        }

        public SpaceGrid(StreamController stream, SpaceDataMap spaceDataMap)
        {
            _stream = stream;
            _map = spaceDataMap;
        }

        public SpaceDataMap GetMap()
        {
            return _map;
        }

        /// <summary>
        /// GetCell returns null for a cell that was never set. That is the signal to create one.
        /// </summary>
        public SpaceData GetOrCreateSpaceData(int x, int y, int z)
        {
            var result = _map.GetCell(x, y, z);
            if (result == null)
            {
                result = new SpaceData();
                _map.SetCell(x, y, z, result);
            }
            return result;
        }

        public SpaceData GetSpaceData(IntVector3 pos)
        {
            return _map.GetCell(pos.x, pos.y, pos.z);
        }

        public SpaceData GetSpaceData(int x, int y, int z)
        {
            return _map.GetCell(x, y, z);
        }

        /// <summary>
        ///     Регистрация хранилища в контроллере.
        ///     Данный метод может быть использован только при первоначальной инициализации сетки,
        ///     т.к. метод добавляет данные не считываясь с файла, а просто в оперативку.
        /// </summary>
        public void RegisterStorage(ISpaceStorage storage)
        {
            // The cell is the position divided by tileSize, with y forced to 0 so every storage
            // lands in the single horizontal layer. Example: tileSize 10 and position (25, 7, 13)
            // give (2.5, 0.7, 1.3) before conversion.
            var pos = IntVector3.CreateFromVector3(storage.GetPosition()/_stream.tileSize);
            pos.y = 0;
            GetOrCreateSpaceData(pos.x, pos.y, pos.z).AddStorage(storage);
        }

        /// <summary>
        /// Replaces every entry in the storage's current cell whose GUID matches. Other cells are
        /// not searched, and nothing is added when no entry matches.
        /// </summary>
        public void UpdateStorage(ISpaceStorage storage)
        {
            var pos = IntVector3.CreateFromVector3(storage.GetPosition()/_stream.tileSize);
            pos.y = 0;
            var storageData = GetOrCreateSpaceData(pos.x, pos.y, pos.z);
            for (var i = 0; i < storageData.storages.Count; i++)
            {
                if (storage.GetGuid() == storageData.storages[i].GetGuid())
                {
                    storageData.storages[i] = storage;
                }
            }
        }

        /// <summary>
        /// Even this lookup creates an empty cell when none exists at that position.
        /// </summary>
        public bool IsHasStorage(ISpaceStorage storage)
        {
            // Определить занимаемый объектом чанк
            var pos = IntVector3.CreateFromVector3(storage.GetPosition()/_stream.tileSize);
            pos.y = 0;
            // Определить массив объектов чанка
            var storageData = GetOrCreateSpaceData(pos.x, pos.y, pos.z);
            // Перебрать все объекты в чанке, т.к. могут присутствовать id с одинаковым значением
            for (var i = 0; i < storageData.storages.Count; i++)
            {
                // Если объект с таким id уже лежит в чанке, то прекратить
                if (storage.GetGuid() == storageData.storages[i].GetGuid())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
