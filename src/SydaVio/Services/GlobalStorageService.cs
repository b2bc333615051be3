using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace SydaVio.Services
{
	/// <summary>
	/// This service stores all the data that is needed to be saved. Must be a simple KEY-OBJECT data type. 
	/// </summary>
	public class GlobalStorageService : BaseService
	{
		Hashtable mStorage;
		
		public GlobalStorageService ()
		{
			mStorage=new Hashtable();
		}
		
		/// <summary>
		/// Keeps the given table itself. Deserialize passes null when data has no
		/// global_storage_service entry.
		/// </summary>
		public GlobalStorageService(Hashtable storage)
		{
			mStorage=storage;
		}

		public override void OnServiceStart ()
		{
			
		}
		/// <summary>
		/// How to USE:
		///SetKey ("notes",new ModNoteList());
		///
		///ModNoteList nlist= (GetKey ("notes") as ModNoteList);
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='obj'>
		/// Object.
		/// </param>
		public void SetKey(string key,object obj)
		{
			if (mStorage.ContainsKey(key)) 
			{
				mStorage[key]=obj;
			} else
			{
				mStorage.Add(key, obj);
			}
		}
		
		public bool ContainsKey(string key)
		{
			return mStorage.ContainsKey(key);
		}
		
		public object GetKey(string key)
		{
			if (mStorage.ContainsKey(key))
			{
				return mStorage[key];
			} else
			{
				return null;
			}
		}
		
		/// <summary>
		/// Creates an empty context on the first use of id. Returns null if id already holds a
		/// value of another type.
		/// </summary>
		public Dictionary<string,string> GetScriptMachineContext(string id)
		{
			if (!mStorage.ContainsKey(id))
			{
				mStorage.Add(id, new Dictionary<string, string>() );
			}
			return mStorage[id] as Dictionary<string,string>;
		}

		public override void Serialize (string directory, Hashtable data, Hashtable dtWorld)
		{
			base.Serialize (directory, data, dtWorld);
			// Stores the live table, not a copy. Hashtable.Add throws if the key is already in
			// data, so call this once per save.
			data.Add ("global_storage_service",mStorage);
		}

		public static GlobalStorageService Deserialize (string directory, Hashtable data, Hashtable dtWorld)
		{
			return new GlobalStorageService((data["global_storage_service"] as Hashtable));
		}
	}
}
