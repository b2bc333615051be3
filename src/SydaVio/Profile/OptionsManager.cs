/*
 * Static settings front end. Each public static property carries an option attribute, stores its
 * value in UserProfileManager.storage, and pushes it to the engine: audio volumes go to the sound
 * engine as RTPC values, while quality and screen mode go to Unity. LoadOptions either replays
 * stored values through the setters or, on first run, marks storage as initialized and applies
 * defaults read from an INI file. GetPossibleOptions finds the attributed properties by reflection
 * and wraps them as bindings for a menu, and SaveOptions persists the whole profile storage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IniParser;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Profile
{
    using Object = System.Object;

    public static class OptionsManager
    {

        #region Audio
        [VolumeOption("_OPTIONS_C_GAME", "_MUSIC_VOLUME")]
        public static float MusicVolume
        {
            get { return UserProfileManager.GetStorageFloat("music_volume"); }
            set
            {
                // Stores the raw 0..100 value written by VolumeOption and sends the same number to
                // the sound engine.
                UserProfileManager.storage["music_volume"] = value;
                AkSoundEngine.SetRTPCValue("MusicVolume", value);
            }
        }

        [VolumeOption("_OPTIONS_C_GAME", "_AMBIENT_VOLUME")]
        public static float AmbientVolume
        {
            get { return UserProfileManager.GetStorageFloat("ambient_volume"); }
            set
            {
                UserProfileManager.storage["ambient_volume"] = value;
                AkSoundEngine.SetRTPCValue("AmbientVolume", value);
            }
        }
        [VolumeOption("_OPTIONS_C_GAME", "_COMMON_VOLUME")]
        public static float CommonVolume
        {
            get { return UserProfileManager.GetStorageFloat("common_volume"); }
            set
            {
                UserProfileManager.storage["common_volume"] = value;
                AkSoundEngine.SetRTPCValue("CommonVolume", value);
            }
        }
        [VolumeOption("_OPTIONS_C_GAME", "_SFX_VOLUME")]
        public static float SFXVolume
        {
            get { return UserProfileManager.GetStorageFloat("sfx_volume"); }
            set
            {
                UserProfileManager.storage["sfx_volume"] = value;
                // Here the storage key and the sound-engine parameter name differ, unlike the
                // other three volumes.
                AkSoundEngine.SetRTPCValue("SoundVolume", value);
            }
        }
        #endregion
        [QualityOption("_OPTIONS_C_VIDEO", "_OPTION_QUALITY")]
        public static int VideoQuality
        {
            get { return UserProfileManager.GetStorageInt("VideoQuality"); }
            set
            {
                // Applied to Unity first, then remembered. The integer is a quality level index, 0
                // to 4 when set through QualityOption.
                QualitySettings.SetQualityLevel(value);
                UserProfileManager.storage["VideoQuality"] = value;
            }
        }

        [BoolOption("_OPTIONS_C_VIDEO", "_OPTION_FULLSCREEN")]
        public static bool Fullscreen
        {
            get { return UserProfileManager.GetStorageBool("Fullscreen"); }
            set
            {
                Screen.fullScreen = value;
                UserProfileManager.storage["Fullscreen"] = value;
            }
        }

        [ResolutionOption("_OPTIONS_C_VIDEO", "_OPTION_RESOLUTION")]
        public static string Resolution
        {
            get
            {
                var str = UserProfileManager.GetStorageString("Resolution");
                if (string.IsNullOrEmpty(str))
                {
                    // With nothing stored, reports the current window size, such as "1280x720", so
                    // the menu always has a value to show.
                    str = Screen.width + "x" + Screen.height;
                }
                return str;
            }
            set
            {
                // Expects "WxH", so "1920x1080" splits into 1920 and 1080. A string without 'x' or
                // with non-numeric parts makes the parse throw before anything is applied or
                // stored.
                var parts = value.Split(new[] { 'x' });
                int w = int.Parse(parts[0]);
                int h = int.Parse(parts[1]);
                // Uses the stored Fullscreen flag, so the resolution keeps whatever screen mode is
                // currently saved.
                Screen.SetResolution(w, h, Fullscreen);
                UserProfileManager.storage["Resolution"] = value;
            }
        }

        public static void ResetToDefaultOptions()
        {
            var ini = new FileIniDataParser();
            // Reads defaults from a path relative to the working directory. Each setting below has
            // a fallback that is used when its INI key is absent.
            var data = ini.ReadFile("Profile/settings.ini");
            var dataAcessor = new IniDataAcessor(data);

            #region Audio
            MusicVolume = dataAcessor.GetFloat("Settings", "MusicVolume", 50);
            AmbientVolume = dataAcessor.GetFloat("Settings", "AmbientVolume", 50);
            CommonVolume = dataAcessor.GetFloat("Settings", "CommonVolume", 50);
            SFXVolume = dataAcessor.GetFloat("Settings", "SFXVolume", 50);
            #endregion
            // Falls back to level 4, the highest label QualityOption offers.
            VideoQuality = dataAcessor.GetInt("Settings", "VideoQuality", 4);
            
            var possibleResolutions = Screen.resolutions;
            var r = new Resolution
            {
                height = dataAcessor.GetInt("Settings", "ResolutionHeight", possibleResolutions[possibleResolutions.Length-1].height),
                width = dataAcessor.GetInt("Settings", "ResolutionWidth", possibleResolutions[possibleResolutions.Length - 1].width),
            };
            
            // Set before Fullscreen, so SetResolution uses the previously stored screen mode; the
            // next line then forces fullscreen on.
            Resolution = r.width + "x" + r.height;
            Fullscreen = true;
        }

        public static void LoadOptions()
        {
            if (UserProfileManager.storage.ContainsKey("options_initialized")) // if data exists, restore
            {
                // Each self-assignment reads the stored value and runs the setter again, which
                // re-applies the value to the sound engine, quality settings and screen after a
                // restart.
                MusicVolume = MusicVolume;
                AmbientVolume = AmbientVolume;
                CommonVolume = CommonVolume;
                SFXVolume = SFXVolume;
                // Resolution is re-applied before Fullscreen, so SetResolution sees the stored
                // flag and the following Fullscreen assignment repeats it.
                VideoQuality = VideoQuality;
                Resolution = Resolution;
                Fullscreen = Fullscreen;
            }
            else
            {
                // The marker is written before defaults are applied, so later loads take the
                // restore branch. Nothing is saved to disk here.
                UserProfileManager.storage["options_initialized"] = true;
                ResetToDefaultOptions();
            }
        }

        public static void SaveOptions()
        {
            // Persists the whole profile storage, not only the option keys.
            UserProfileManager.GetInstance().Save();
        }

        public static OptionBinding[] GetPossibleOptions(string tag = null)
        {
            var optionsList = new List<OptionBinding>();

            // Only properties declared public and static on this class are considered.
            var t = typeof (OptionsManager);
            // сбор всех опций, помеченных артрибутом-потомком BaseOption
            PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.Static); // only static
            foreach (PropertyInfo property in properties)
            {
                // Subclasses of BaseOption match as well, because the filter is the BaseOption
                // type.
                Object[] attributeArray = property.GetCustomAttributes(typeof(BaseOption), true);
                foreach (Object attObj in attributeArray)
                {
                    if (attObj is BaseOption)
                    {
                        // A null or empty tag returns every option. Otherwise only options whose
                        // tag matches exactly, such as "_OPTIONS_C_VIDEO", are returned.
                        if (string.IsNullOrEmpty(tag) || tag == (attObj as BaseOption).GetTag())
                        {
                            // Passes the Type object as the target. Reflection ignores the target
                            // for static properties, so reads and writes reach the static values.
                            optionsList.Add(new OptionBinding(property, attObj as BaseOption, t));
                        }
                    }
                }
            }
            return optionsList.ToArray();
        }

    }
}
