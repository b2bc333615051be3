/*
 * Gives an entity's renderers one material per slot, chosen once and then kept across saves. On
 * the first load, Init turns the config "material" list into concrete names; an entry with "|"
 * alternatives is reduced to one random pick. Later loads read the stored list instead. Every load
 * then looks up each name in the entity's MaterialCollection and writes it into the matching slot
 * of every child renderer. OnSave stores the flag and the list for the next load.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using SydaVio.Core;
using SydaVio.Main;
using SydaVio.Extensions;

namespace SydaVio.Components.Nature
{
    public class MaterialOverride : BaseComponent
    {
        bool m_MaterialOverrideInited;
        /// <summary>
        /// Stays -1 until Init meets a "|" entry; after that it holds the pick from the last such
        /// entry.
        /// </summary>
        int index = -1;
        string[] m_UsedMaterials;

        public int GetIndex()
        {
            return index;
        }

        public override void OnLoad(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
        {
            base.OnLoad(storage);

            // A missing flag reads as false, so a new entity goes through Init; after that the
            // flag is saved as true and the stored names are used.
            m_MaterialOverrideInited = storage.GetBool("materialOverrideInited", false);
            if (!storage.GetBool("materialOverrideInited", false))
            {
                m_MaterialOverrideInited = true;

                Init();
            }
            else
            {
                m_UsedMaterials = storage.GetObject("materialOverrideMaterials") as string[];
            }

            var renderers = Entity.gameObject.GetComponentsInChildren<Renderer>(true);
            for (int m = 0; m < renderers.Length; m++)
            {
                // sharedMaterials returns an array, so slots are edited here and written back as a
                // whole below.
                Material[] mats = renderers[m].sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    // Slot i takes name i for every renderer; with 2 names, a renderer with 3
                    // slots keeps its third material.
                    if (i < m_UsedMaterials.Length)
                    {
                        mats[i] = GetMaterial(m_UsedMaterials[i]);
                    }
                }
                renderers[m].sharedMaterials = mats;
            }
        }

        /// <summary>
        /// Linear search by exact name through the MaterialCollection; returns null when no
        /// material has that name.
        /// </summary>
        public Material GetMaterial(string name)
        {
            Material[] mtrs = Entity.GetComponent<MaterialCollection>().materials;
            for (int i = 0; i < mtrs.Length; i++)
            {
                if (mtrs[i].name == name) return mtrs[i];
            }
            return null;
        }

        public void Init()
        {
            List<string> localUsedMaterials = new List<string>();
            string[] localMaterials = Entity.config.GetStringArray("material");
            for (int l = 0; l < localMaterials.Length; l++)
            {
                if (localMaterials[l].IndexOf("|") > -1)
                {
                    string[] m = localMaterials[l].Split('|');
                    // For "oak|birch|pine", index is 0, 1 or 2 and that name is kept.
                    index = UnityEngine.Random.Range(0, m.Length);
                    localUsedMaterials.Add(m[index]);
                }
                else
                {
                    localUsedMaterials.Add(localMaterials[l]);
                }
            }
            m_UsedMaterials = localUsedMaterials.ToArray();
        }

        

        public override void OnSave(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
        {
            storage.SetBool("materialOverrideInited", m_MaterialOverrideInited);
            storage.SetObject("materialOverrideMaterials", m_UsedMaterials);
            base.OnSave(storage);
        }
    }
}
