/*
 * Holds named float perk values and stores them in the save data under "perk_service". Deserialize
 * builds a new service around the dictionary found there, and GetFloatValue returns a stored value
 * or the given default.
 */
using System.Collections.Generic;
using System.Collections;
using SydaVio.Core;

namespace SydaVio.Services
{
	public class GlobalPerkService : BaseService
	{
        private Dictionary<string, float> storage;

        public GlobalPerkService()
        {
            storage = new Dictionary<string, float>();
        }

        public GlobalPerkService(Dictionary<string, float> data)
        {
            storage = data;
        }
        
        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            // The dictionary object itself goes into the hashtable.
            data["perk_service"] = storage;
        }

        public static GlobalPerkService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            // The as-cast gives null if the key is missing or holds another type. The new service
            // then holds null storage, and GetFloatValue on it would throw.
            Dictionary<string, float> storage = data["perk_service"] as Dictionary<string, float>;

            return new GlobalPerkService(storage);
        }

        public float GetFloatValue(string key, float def = 0.0f)
        {
            if (storage.ContainsKey(key))
            {
                return storage[key];
            }
            // Keys that are absent return def, which is 0 unless given.
            return def;
        }
	}
}
