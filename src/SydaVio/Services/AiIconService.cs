/*
 * Builds one object pool per section of the "icons" config table when the service starts, using
 * the section's bundle and capacity. It then shows pooled icons for owner objects. AttachIcon
 * fetches from the pool named by the section and records the icon per owner, and HideIcon hides it
 * and clears the record.
 */
using System.Collections.Generic;
using SydaVio.Components.Icon;
using SydaVio.Components.Character;

using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Services
{
    public class AiIconService : MonoBehaviourService
    {
        /// <summary>
        /// Assigned in OnServiceStart, so it is null before the service starts.
        /// </summary>
        public static AiIconService current;

        public void Awake()
        {
        }

        public override void OnServiceStart()
        {
            current = this;

            IniDataAcessor iconsDb = ConfigDatabase.instance.GetTable("icons");

            var sections = iconsDb.GetSectionNames();
            foreach (string section in sections)
            {
                CreatePool(section);
            }
        }

        private void CreatePool(string iconsName)
        {
            var icon = ConfigDatabase.instance.GetSection("icons", iconsName);

            GameObject go = BundleUtils.CreateFromBundle(icon.GetString("bundle", ""));
            go.name = iconsName;
            go.AddComponent<IconPoolable>();

            GameController.instance.pooler.CreatePool(go, icon.GetInt("capacity", 1)).ActivateObjects();
        }

        /// <summary>
        /// Maps each owner to its shown icon. HideIcon leaves the key with a null value, which
        /// AttachIcon treats as free.
        /// </summary>
        Dictionary<GameObject, GameObject> icons = new Dictionary<GameObject, GameObject>();

        public void AttachIcon(string iconsName, GameObject owner, Vector3 position, float scale = 1.0f)
        {
            // An owner with a live icon keeps it, and the new name, position and scale are
            // ignored.
            if (icons.ContainsKey(owner) && icons[owner] != null)
            {
                return;
            }

            GameObject poolItem = GameController.instance.pooler.Fetch(iconsName);
            poolItem.GetComponent<IconPoolable>().ShowIcon(owner, position, scale);
            icons[owner] = poolItem;
        }

        public void HideIcon(GameObject owner)
        {
            if (icons.ContainsKey(owner) && icons[owner] != null)
            {
                icons[owner].GetComponent<IconPoolable>().HideIcon();
                icons[owner] = null;
            }
        }
    }
}
