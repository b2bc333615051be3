/*
 * Serializable per-player profile holding a name, a Hashtable of arbitrary stored values, and
 * helpers for the save-folder layout. The profile root holds the working save, and numbered
 * sibling folders hold save slots. PreloadSlot copies a slot over the root and reloads, while
 * GetSaveSlots scans the root and slots 1 to 5 for save metadata. World unlock flags live in
 * storage as "world_unlocked_N" keys, and unlocking saves through the profile manager at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Helpers;

namespace SydaVio.Profile
{
    [System.Serializable]
    public class UserProfile
    {
        /// <summary>
        /// Summary of one save slot as read from its saveinfo.dat. A slotIndex of 0 denotes the
        /// profile root rather than a numbered folder.
        /// </summary>
        public struct sSlotData
        {
            public int slotIndex;
            public string date;
            public string worldName;
            public string questName;
            public string worldGuid;
            public string playerLevel;
            public string questDescription;

            public sSlotData(int idx, string date, string worldName, string questName,string worldGuid,string playerLevel, string questDescription)
            {
                slotIndex = idx;
                this.date = date;
                this.worldName = worldName;                
                this.questName = questName;                
                this.worldGuid = worldGuid;                
                this.playerLevel = playerLevel;          
                this.questDescription = questDescription;                
            }

            public string GetDebugString()
            {
                return string.Format("{0}:{1} {2} ({3})", slotIndex, date, worldName, questName);
            }

            public string GetScreenFile()
            {
                return System.IO.Path.Combine(GetDirectory(), "screen.png");
            }

            public string GetDirectory()
            {
                // Maps slot 0 to -1 so it resolves to the profile root, matching how GetSaveSlots
                // numbers the root.
                return UserProfileManager.GetInstance().GetCurrentProfile().GetDirectory((slotIndex == 0) ? -1 : slotIndex);
            }

        }

        public string name;
        public string latestWorldGUID;

        public bool selected = false;

        /// <summary>
        /// Free-form key/value store. The typed getters below cast entries back and throw if the
        /// stored type differs.
        /// </summary>
        public Hashtable storage = new Hashtable();

        /// <summary>
        /// Excluded from serialization, so it is null after loading and is rebuilt on first use by
        /// GetWorldManager.
        /// </summary>
        [System.NonSerialized] private WorldManager worldManager;

        public UserProfile(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Отдает директорию для сохранений текущего пользователя.
        /// </summary>
        public string GetDirectory(int slot = -1)
        {
            // For a profile named "player", -1 gives "<save dir>player/" and slot 3 gives "<save
            // dir>player3/". Slot 0 gives "player0/", not the root.
            if (slot < 0)
                return UserProfileManager.GetSaveDirectory() + name + "/";
            else
                return UserProfileManager.GetSaveDirectory() + name + slot + "/";
        }

        public string GetWorldDirectory(WorldLoadInfo worldLoadInfo)
        {
            // World data sits under the root directory, not under a slot folder.
            return GetDirectory() + worldLoadInfo.uuid + "/";
        }

        public WorldManager GetWorldManager()
        {
            if (worldManager == null)
            {
                worldManager = new WorldManager(this);
            }
            return worldManager;
        }

        /// <summary>
        /// Check, if the world number i was unlocked for the loading
        /// </summary>
        public bool IsWorldUnlocked(int i)
        {
            if (i < 1) return true; // the first world unlocks from start!
            // Only the presence of the key matters; the stored value is not read.
            var unlocked = storage.ContainsKey("world_unlocked_"+i);
            return unlocked;
        }

        /// <summary>
        /// Unlock the world for the loading via extended exit.
        /// </summary>
        public void UnlockWorld(int i)
        {
            storage["world_unlocked_" + i] = true;
            UserProfileManager.GetInstance().Save();
        }
        /// <summary>
        /// Unlock all worlds in range [from][to]
        /// </summary>
        public void UnlockWorld(int from, int to,bool ignoreHidden = true)
        {
            // Both bounds are inclusive. If from is greater than to, nothing is unlocked, but the
            // profile is still saved.
            for (var i = from; i <= to;++i)
            {
                // Passes the world index as a string to the hidden-world lookup. Hidden worlds are
                // skipped unless ignoreHidden is false.
                var ignoreW = ignoreHidden && (SydaVio.Main.Profile.WorldDefinitionManager.GetWorldHidden(i.ToString()));
                if (ignoreW == false)
                {
                    storage["world_unlocked_" + i] = true;
                }
            }
            UserProfileManager.GetInstance().Save();
        }

        /// <summary>
        /// Инициализация сейва для дальнейшей загрузки.
        /// Файлы из папки слота копируются в корень профиля - работа с ними ведется прямиком оттуда.
        /// </summary>
        /// <param name="slot"></param>
        public void PreloadSlot(int slot)
        {
            var directory = GetDirectory(slot);
            if (System.IO.Directory.Exists(directory))
            {
                // Wipes the root before copying so that files not present in the slot do not
                // survive. This only happens when the slot folder exists.
                System.IO.Directory.Delete(GetDirectory(), true);
                FSHelper.DirectoryCopy(directory, GetDirectory(), true);

                // Reloads so the in-memory state matches the files just copied into the root.
                UserProfileManager.instance.Reload();
            }
        }

        public float GetStorageFloat(string key)
        {
            if (storage.ContainsKey(key))
            {
                // These getters return 0, false or "" for a missing key. A present key holding
                // another type throws InvalidCastException.
                return (float)storage[key];
            }
            return 0;
        }

        public int GetStorageInt(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (int)storage[key];
            }
            return 0;
        }

        public bool GetStorageBool(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (bool)storage[key];
            }
            return false;
        }

        public string GetStorageString(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (string)storage[key];
            }
            return "";
        }
        
        public sSlotData[] GetSaveSlots()
        {
            var files = new List<sSlotData>();
            // Index 0 scans the profile root and 1 to 5 scan the numbered slot folders. A folder
            // is listed only if it holds saveinfo.dat.
            for (var i = 0; i <= 5; ++i)
            {
                var folder = GetDirectory((i > 0) ? i : -1);
                if ((System.IO.Directory.Exists(folder)) && (System.IO.File.Exists(System.IO.Path.Combine(folder, "saveinfo.dat"))))
                {
                    var table = BinarySerializer.Deserialize(System.IO.Path.Combine(folder, "saveinfo.dat")) as Hashtable;
                    // Fields are read with "as string", so a missing or non-string entry becomes
                    // null instead of throwing.
                    var data = new sSlotData(i, table["time"] as string, table["currentworld"] as string, table["active_quest"] as string,table["worldguid"] as string, table["playerlevel"] as string, table["questdescription"] as string);
                    
                    files.Add(data);
                }
            }
            return files.ToArray();
        }
    }
}
