/*
 * Manages user profiles under Goliath/Local/ in local application data. profiles.dat holds the
 * profile names, each profile lives in <name>/profile.dat, and settings.dat holds the shared
 * storage Hashtable. The constructor registers itself as the static instance and then loads these
 * files, and GetInstance creates one on demand. Save rewrites all three kinds of file, while Clear
 * deletes the directory and empties the in-memory list.
 */
using System.Collections;
using UnityEngine;
using System;
using System.IO;
using SydaVio;
using SydaVio.Helpers;
using SydaVio.Profile;

namespace SydaVio.Profile{
	public class UserProfileManager {

        public static UserProfileManager instance;

	    /// <summary>
	    /// The folder is created on demand. The path keeps its trailing slash, so callers append
	    /// file names by plain concatenation.
	    /// </summary>
	    public static string GetSaveDirectory(){
		    string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

		    path = System.IO.Path.Combine(path, "Goliath/Local/");
			
			if(!Directory.Exists(path)){
				Directory.CreateDirectory(path);
			}
			
			return path;
		}

		public static string GetNetworkSaveDirectory(){
			string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
			
			path = System.IO.Path.Combine(path, "Goliath/Network/");
			
			if(!Directory.Exists(path)){
				Directory.CreateDirectory(path);
			}
			
			return path;
		}

		public UserProfile[] profiles = new UserProfile[0];

		/// <summary>
		/// Static and shared across instances; a new manager replaces it only when settings.dat
		/// exists.
		/// </summary>
		public static Hashtable storage = new Hashtable();

		public UserProfileManager(){
            // The instance is set first, so GetInstance returns this object even while loading is
            // still in progress.
            UserProfileManager.instance = this;

            if (File.Exists(UserProfileManager.GetSaveDirectory()+"profiles.dat")){
				string[] profileNames = SydaVio.Helpers.BinarySerializer.Deserialize(
                    UserProfileManager.GetSaveDirectory() + "profiles.dat") as string[];

				profiles = new UserProfile[profileNames.Length];
				for(int i=0; i<profileNames.Length; i++){

					profiles[i] = SydaVio.Helpers.BinarySerializer.Deserialize(
                        UserProfileManager.GetSaveDirectory() + System.IO.Path.Combine(profileNames[i], "profile.dat")) as UserProfile;

				}
			}

            if (File.Exists(UserProfileManager.GetSaveDirectory() + "settings.dat"))
            {
				storage = SydaVio.Helpers.BinarySerializer.Deserialize(
                    UserProfileManager.GetSaveDirectory() + "settings.dat") as Hashtable;
			}

		}

		/// <summary>
		/// Names are not checked for duplicates. The new profile is appended and everything is
		/// saved at once.
		/// </summary>
		public void CreateProfile(string name){

			var profile = new UserProfile(name);
            Directory.CreateDirectory(profile.GetDirectory(-1));

            int pos = profiles.Length;
            Array.Resize(ref profiles, profiles.Length+1);
			profiles[pos] = profile;

			Save();
		}


		/// <summary>
		/// Writes the name list, then each profile, then storage, and each file is rewritten in
		/// full.
		/// </summary>
		public void Save(){

			string[] names = new string[profiles.Length];
			for(int i=0; i<names.Length; i++){
				names[i] = profiles[i].name;
			}

            SydaVio.Helpers.BinarySerializer.Serialize(
                UserProfileManager.GetSaveDirectory() + "profiles.dat", names);

			for(int i=0; i<profiles.Length; i++){
                SydaVio.Helpers.BinarySerializer.Serialize(
                    UserProfileManager.GetSaveDirectory() + System.IO.Path.Combine(profiles[i].name, "profile.dat"), profiles[i]);
			}

            SydaVio.Helpers.BinarySerializer.Serialize(
                UserProfileManager.GetSaveDirectory() + "settings.dat", storage);

		}

		/// <summary>
		/// The first selected profile wins; otherwise the first profile is returned, and null only
		/// when the list is empty.
		/// </summary>
		public UserProfile GetCurrentProfile(){
			for(int i=0; i<profiles.Length; i++){
				if(profiles[i].selected == true){
					return profiles[i];
				}
			}

			if(profiles.Length > 0){
				return profiles[0];
			}

			return null;
		}

		/// <summary>
		/// Unlike the constructor, this leaves storage untouched and keeps the current profiles
		/// when profiles.dat is missing.
		/// </summary>
		public void Reload(){
            if (File.Exists(UserProfileManager.GetSaveDirectory()+"profiles.dat")){
				string[] profileNames = SydaVio.Helpers.BinarySerializer.Deserialize(
                    UserProfileManager.GetSaveDirectory() + "profiles.dat") as string[];

				profiles = new UserProfile[profileNames.Length];
				for(int i=0; i<profileNames.Length; i++){

					profiles[i] = SydaVio.Helpers.BinarySerializer.Deserialize(
                        UserProfileManager.GetSaveDirectory() + System.IO.Path.Combine(profileNames[i], "profile.dat")) as UserProfile;
				}
			}
		}


		public UserProfile GetProfile(string name){
			for(int i=0; i<profiles.Length; i++){
				if(profiles[i].name == name){
					return profiles[i];
				}
			}

			return null;
		}

	    /// <summary>
	    /// Profiles are matched by reference. If the argument is not in the list, every profile is
	    /// cleared and the argument's own flag stays unchanged.
	    /// </summary>
	    public void SelectProfile(UserProfile profile){
			for(int i=0; i<profiles.Length; i++){
				if (profiles[i] == profile){
					profile.selected = true;
				}else{
					profiles[i].selected = false;
				}
			}
		}
	    
	    /// <summary>
	    /// settings.dat is deleted along with the directory, but the static storage keeps its
	    /// values until the next Save writes them back.
	    /// </summary>
	    public void Clear(){
            Directory.Delete(UserProfileManager.GetSaveDirectory(), true);
            this.profiles = new UserProfile[0];
		}
	    
	    public static UserProfileManager GetInstance(){
            if (UserProfileManager.instance == null)
                new UserProfileManager();

		    return UserProfileManager.instance;
	    }

	    /// <summary>
	    /// Unboxing needs the stored value to be exactly a float; a boxed int, for example, throws
	    /// InvalidCastException. A missing key gives 0, like the other getters' defaults.
	    /// </summary>
	    public static float GetStorageFloat(string key){
		    if (storage.ContainsKey(key)){
			    return (float)storage[key];
		    }
			    
		    return 0;
	    }

	    public static int GetStorageInt(string key){
		    if (storage.ContainsKey(key)){
			    return (int)storage[key];
		    }
			    
		    return 0;
	    }

	    public static bool GetStorageBool(string key){
		    if (storage.ContainsKey(key))
			    return (bool)storage[key];
		    return false;
	    }

	    public static string GetStorageString(string key){
		    if (storage.ContainsKey(key))
			    return (string)storage[key];
		    return "";
	    }
    }
}
