/*
 * Keeps each profile's list of worlds as pairs of config path and uuid in worldlist.dat in the
 * profile directory. The constructor loads that file through a BinaryFormatter limited by
 * WorldListBinder. RegisterWorld appends an entry and rewrites the whole file at once. Lookups
 * scan the array by uuid.
 */
using System;
using System.Linq;
using SydaVio.Extensions;
using System.Xml;
using SydaVio.Helpers;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace SydaVio.Profile{
	[System.Serializable]
	public struct WorldLoadInfo{
		public string xml;
		public string uuid;

		public WorldLoadInfo(string xml, string uuid){
			this.xml = xml;
			this.uuid = uuid;
		}
	}

	/// <summary>
	/// Throws on any type other than WorldLoadInfo or its array, so a file holding other types
	/// fails to load and never creates them.
	/// </summary>
	sealed class WorldListBinder : SerializationBinder{
		public override Type BindToType(string assemblyName, string typeName){
			if (typeName == typeof(WorldLoadInfo).FullName)
				return typeof(WorldLoadInfo);
			if (typeName == typeof(WorldLoadInfo[]).FullName)
				return typeof(WorldLoadInfo[]);
			throw new SerializationException("Unexpected type in world list: " + typeName);
		}
	}

	public class WorldManager{
		public WorldLoadInfo[] worlds = new WorldLoadInfo[0];
		public UserProfile profile;
		public WorldManager(UserProfile profile){

			string path = profile.GetDirectory(-1) + "worldlist.dat";

			if(System.IO.File.Exists(path)){
				System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open);
				worlds = new BinaryFormatter{ Binder = new WorldListBinder() }.Deserialize(stream) as WorldLoadInfo[];
				stream.Close();
			}

			this.profile = profile;
		}

		/// <summary>
		/// Returns the first match. An unknown uuid gives a default struct whose xml and uuid are
		/// null.
		/// </summary>
		public WorldLoadInfo GetByUUID(string uuid){
			for (int i = 0; i<worlds.Length; i++){
				if (worlds[i].uuid == uuid){
					return worlds[i];
				}
			}
			return new WorldLoadInfo();
		}

		/// <summary>
		/// A null or empty uuid returns false right away. HaveWorld has no such guard and would
		/// match an entry whose uuid is null.
		/// </summary>
		public bool IsContainsUUID(string uuid){
		    if (string.IsNullOrEmpty(uuid)) return false;
		    
		    for (int i=0; i<worlds.Length; i++){
				if (worlds[i].uuid == uuid)
					return true;
			}
			return false;
		}

		public bool HaveWorld(string uuid){
			for(int i = 0; i < worlds.Length; i++){
				if(worlds[i].uuid == uuid){
					return true;
				}
			}

			return false;
		}

		public string[] GetUUIDArray(){
			return worlds.Select(x => x.uuid).ToArray();
		}

		public string GetFirstWorldPath(){
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = new XmlDummyResolver();
			doc.Load(PathUtils.GetPath("data/config/worlds.xml"));
			// Reads the file attribute of the root's first grandchild, or an empty string if that
			// attribute is absent.
			return doc.DocumentElement.FirstChild.FirstChild.GetStringAttribute("file", "");
		}

		/// <summary>
		/// Duplicates are not checked, so registering a uuid twice adds two entries and GetByUUID
		/// returns the earlier one. With two worlds, the new entry goes to index 2 and the length
		/// becomes 3.
		/// </summary>
		public WorldLoadInfo RegisterWorld(string xml, string uuid){
		    int index = this.worlds.Length;
		    Array.Resize(ref this.worlds, this.worlds.Length+1);
		    this.worlds[index] = new WorldLoadInfo(xml, uuid);
			Save();

			return worlds[index];
		}

		public void Save(){
			string path = profile.GetDirectory(-1) + "worldlist.dat";
			
			// FileMode.Create truncates an existing file, so the list is rewritten in full.
			System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Create);
			new BinaryFormatter().Serialize(stream, worlds);
			stream.Close();
		}
	}
}
