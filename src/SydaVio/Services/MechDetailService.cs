/*
 * Indexes the "details" configuration table by splitting each section name into three keys, and
 * serves lookups, summed or merged values, icons and effect lists from that index. Load builds the
 * index at Init and runs again whenever the ConfigDatabase reports a reload; Destroy detaches that
 * handler. The summing and merging helpers query one section per body part (head, body, hand,
 * leg). The effect helpers add or remove the "effect" templates of one section on an entity's
 * DamageEffectProcessor.
 */
using System.Collections.Generic;
using SydaVio.Achievements;
using SydaVio.Components;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Services
{
    /// <summary>
    /// Performance Details staff.
    /// </summary>
    internal class MechDetailService : BaseService
    {
        /// <summary>
        /// 1 level-mech type(e.g. "h1")
        /// 2 level- detail type(hand, head, body, foot)
        /// 3 level- detail id (e.g. "hand1", "head2")
        /// </summary>
        Dictionary<string, Dictionary<string, Dictionary<string, IniSectionAccessor>>> detailBase;

        /// <summary>
        /// Description of detail types and their directory names.
        /// </summary>
        public enum DetailType
        {
			Body,Leg,Head,Hand
        }
		
		/// <summary>
		/// Subscribes before the first Load so that later reloads rebuild the index. Destroy
		/// removes the same handler.
		/// </summary>
		public override void Init ()
		{
			ConfigDatabase.instance.OnDatabaseReloaded+=Instance_OnDatabaseReloaded;
			Load();
		}
		
		public void Load()
		{
            /// Takes the settings in the table.
		    var data = ConfigDatabase.instance.GetTable("details");

		    // Section names are the only source of the three keys; the contents of each section
		    // are fetched separately by name below.
		    var details = data.SectionNamesToArray ();

            //1 Creates - mech type list
            //2 Creates - mech subtype list
            //3 Creates - detail for subtype - mech - returns setting file
		    detailBase = new Dictionary<string, Dictionary<string, Dictionary<string, IniSectionAccessor>>>();

            // each line is like [h1_body_body1]. Lets fill the base.
            for (int i = 0; i < details.Length; i++)
		    {
                //split array data 
		        string[] strNum = details[i].Split(new [] {"_"}, System.StringSplitOptions.RemoveEmptyEntries);
                // Names that do not split into exactly three non-empty pieces, such as "h1_body"
                // or "h1_body_a_b", are skipped. Consecutive underscores count as one separator,
                // so "h1__body_body1" yields the same keys as "h1_body_body1".
                if(strNum.Length==3)
		        {
                    //fill in the variables
                    string arrMech = strNum[0];
                    string arrType = strNum[1];
		            string arrDetail= strNum[2];
                    //file settings
                    IniSectionAccessor config = ConfigDatabase.instance.GetSection("details", details[i]);

                    //If there is mech's type in the database
                    if (detailBase.ContainsKey(arrMech))
                    {
                        // Missing levels are created on demand, and a later section with the same
                        // three keys replaces the earlier accessor.
                        if (detailBase[arrMech].ContainsKey(arrType))
                        {
                            //This option is triggered when code gets 'Reload lunch'
                            if (detailBase[arrMech][arrType].ContainsKey(arrDetail))
                            {
                                detailBase[arrMech][arrType][arrDetail] = config;
                            }
                            else
                            {
                                detailBase[arrMech][arrType].Add(arrDetail, config);
                            }
                        }
                        else
                        {
                            detailBase[arrMech].Add(arrType, new Dictionary<string, IniSectionAccessor>() );
                            detailBase[arrMech][arrType].Add(arrDetail, config);
                        }
                    }
                    else
                    {
                        detailBase.Add(arrMech, new Dictionary<string, Dictionary<string, IniSectionAccessor>>());
                        detailBase[arrMech].Add(arrType, new Dictionary<string, IniSectionAccessor>());
                        detailBase[arrMech][arrType].Add(arrDetail, config);
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates the string arrays under key from up to four sections, in head, body, hand,
        /// leg order. A part with no section adds nothing.
        /// </summary>
        internal string[] GetConfigStringArray(string mechType, string head, string body, string hand, string leg, string key, float default_val = 0f, bool track = false)
        {
            List<string> data = new List<string>();
            // The part identifier goes in the second key and the part name in the third, so the
            // head lookup reads the section named mechType + "_" + head + "_Head".
            data.AddRange(GetStringArrayOrEmpty(GetConfig(mechType, head, "Head"), key));
            data.AddRange(GetStringArrayOrEmpty(GetConfig(mechType, body, "Body"), key));
            data.AddRange(GetStringArrayOrEmpty(GetConfig(mechType, hand, "Hand"), key));
            data.AddRange(GetStringArrayOrEmpty(GetConfig(mechType, leg, "Leg"), key));

            return data.ToArray();
        }

        /// <summary>
        /// Each part with no section contributes default_val. For example, with default_val 1, a
        /// head value of 2 and the other three sections missing, the sum is 2 + 1 + 1 + 1 = 5.
        /// </summary>
        internal float GetConfigSumFloatValue(string mechType, string head, string body, string hand, string leg, string key, float default_val = 0f, bool track = false) {
            float result = 0;
            result += GetFloatOrDefault(GetConfig(mechType, head, "Head"), key, default_val);
            result += GetFloatOrDefault(GetConfig(mechType, body, "Body"), key, default_val);
            result += GetFloatOrDefault(GetConfig(mechType, hand, "Hand"), key, default_val);
            result += GetFloatOrDefault(GetConfig(mechType, leg, "Leg"), key, default_val);

            return result;
		}

        private float GetFloatOrDefault(IniSectionAccessor config, string key, float default_val)
        {
            return config != null ? config.GetFloat(key, default_val) : default_val;
        }

        private string[] GetStringArrayOrEmpty(IniSectionAccessor config, string key)
        {
            return config != null ? config.GetStringArray(key) : new string[0];
        }

        /// <summary>
        /// Rebuilds the whole index so that edited sections take effect.
        /// </summary>
        private void Instance_OnDatabaseReloaded()
        {
            Load();
        }
		
		public override void Destroy ()
		{
			ConfigDatabase.instance.OnDatabaseReloaded-=Instance_OnDatabaseReloaded;
		}


		/// <summary>
        /// Getting values from config files.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sub_type"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        public IniSectionAccessor GetConfig(string type, string sub_type, string detail)
        {
            // Returns null for any missing level, or before the first Load; callers treat null as
            // no data.
            if (detailBase != null)
            {
                if (detailBase.ContainsKey(type))
                {
                    if (detailBase[type].ContainsKey(sub_type))
                    {
                        if (detailBase[type][sub_type].ContainsKey(detail))
                            return detailBase[type][sub_type][detail];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Getting of all the types of mechs.
        /// </summary>
        public string[] GetAllTypes()
        {
            List<string> types = new List<string>();
            // The order follows the dictionary's enumeration, not any sorting.
            foreach (var type in detailBase.Keys)
            {
                types.Add(type);
            }
            return types.ToArray();
        }

        /// <summary>
        /// Getting Subspecies of mech.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public string[] GetAllSubTypes(string type)
        {
            List<string> types = new List<string>();
            // An unknown type yields an empty array rather than null.
            if (detailBase.ContainsKey(type))
            {
                foreach (var subType in detailBase[type].Keys)
                {
                    types.Add(subType);
                }
            }
            return types.ToArray();
        }
        
		/// <summary>
		/// Gets the sprite on.
		/// </summary>
		/// <returns>The sprite on.</returns>
		/// <param name="type">Type of mech</param>
		/// <param name="sub_type">Sub_type of mech.</param>
		/// <param name="detail">Detail.</param>
        public Sprite GetIconOn(string type, string sub_type, DetailType detail)
        {
            // Icons live in a folder named type_sub_type. When the "_on" file is missing from
            // disk, the shared secret.png is used instead.
            string path = "data/textures/icons/details/" + type + "_" + sub_type + "/" + GetIconNameByType(detail) + "_on.png";
            if (!System.IO.File.Exists(PathUtils.GetPath(path)))
            {
                path = "data/textures/icons/details/secret.png";
            }

            return GameFacadeSingleton.Instance.textureDatabase.GetSprite(path);
        }

        public string GetIconPath(string type, string sub_type, DetailType detail)
        {
            // Builds the same path as GetIconOn but returns it instead of loading a sprite.
            string path = "data/textures/icons/details/" + type + "_" + sub_type + "/" + GetIconNameByType(detail) + "_on.png";
            if (!System.IO.File.Exists(PathUtils.GetPath(path)))
            {
                path = "data/textures/icons/details/secret.png";
            }

            return path;
        }

		/// <summary>
		/// Gets the sprite off.
		/// </summary>
		/// <returns>The sprite off.</returns>
		/// <param name="type">Type.</param>
		/// <param name="sub_type">Sub type.</param>
		/// <param name="detail">Detail.</param>
        public Sprite GetIconOff(string type, string sub_type, DetailType detail)
        {
            
            // Same lookup as GetIconOn, with the "_off" suffix.
            string path = "data/textures/icons/details/" + type + "_" + sub_type + "/" + GetIconNameByType(detail) + "_off.png";
            if (!System.IO.File.Exists(PathUtils.GetPath(path)))
            {
                path ="data/textures/icons/details/secret.png";
            }
            return GameFacadeSingleton.Instance.textureDatabase.GetSprite(path);
        }

		/// <summary>
		/// File names differ from the enum names: Leg maps to "foots" and Hand to "hands". An
		/// undefined enum value gives an empty name.
		/// </summary>
		private string GetIconNameByType(DetailType detail)
		{
		    switch (detail)
            {
                case DetailType.Body:
                    return "body";
                case DetailType.Leg:
                    return "foots";
                case DetailType.Hand:
                    return "hands";
                case DetailType.Head:
                    return "head";
            }
		    return "";
		}

        /// <summary>
        /// Gets rid of effects that are attached to this model.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sub_type"></param>
        /// <param name="detail"></param>
        /// <param name="entity"></param>
        internal void RemoveEffects(string type, string sub_type, string detail, GameEntity entity)
        {
            // With no entity there is nothing to clean up. A null key is logged as an error
            // instead of being looked up.
            if (entity == null)
                return;

            if (type == null || sub_type == null || detail == null)
            {
                Debug.LogError("RemoveEffects someone null: " + type + " " + sub_type + " " + detail + " entity:" + entity.name);
                return;
            }

            //What to restore
            DamageEffectProcessor processor = entity.GetComponent<DamageEffectProcessor>();
            // Entities without a DamageEffectProcessor, and details with no section, are left
            // untouched.
            if (processor != null)
            {
                //Шаблоны эффектов
                var detailConfig = GetConfig(type, sub_type, detail);
                if (detailConfig == null)
                    return;

                //Раскидываем по темплейтам эффектов.
                var effects = detailConfig.GetStringArray("effect");
                // Removes each template named in the section's "effect" array, the same list that
                // AddEffects adds.
                for (var i = 0; i < effects.Length; i++)
                {
                    var effect = effects[i];
                    processor.RemoveEffect(effect);
                }
            }
        }

        /// <summary>
        /// Adding effects attached to his model.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sub_type"></param>
        /// <param name="detail"></param>
        /// <param name="entity"></param>
        internal void AddEffects(string type, string sub_type, string detail, GameEntity entity)
        {
            // Any null argument logs a warning and adds nothing. Entities without a
            // DamageEffectProcessor, and details without a section, are skipped silently.
            if (entity == null || sub_type == null || detail == null || type == null)
            {
                Debug.LogWarning("Something is null while adding mech detail effects.");
                return;
            }
            //What to restore
            var processor = entity.GetComponent<DamageEffectProcessor>();
            if (processor != null)
            {
                //Шаблоны эффектов
                var detailConfig = GetConfig(type, sub_type, detail);

                if (detailConfig != null)
                {
                    //Раскидываем по темплейтам эффектов.
                    var effects = detailConfig.GetStringArray("effect");
                    for (var i = 0; i < effects.Length; i++)
                    {
                        var effect = effects[i];
                        processor.AddEffect(effect);
                    }
                }
            }
        }
    }
}
