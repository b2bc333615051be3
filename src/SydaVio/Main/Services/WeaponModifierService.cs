/*
 * Stores named multipliers per GameObject in three separate tables, for range, distance and
 * sector, and combines them on request. Each table maps an object to a name-to-value dictionary.
 * Adding with an existing name replaces its value, and removal works either for one object or for
 * a name across every object. The getter returns the product of all values for that object. The
 * three groups of methods are identical except for the table they use.
 */
using UnityEngine;
using System.Collections.Generic;
using Apex.WorldGeometry;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Core.LoaderTasks;

namespace SydaVio.Main.Services
{
    public class WeaponModifierService : BaseService
    {		
        /// <summary>
        /// The outer key is the affected object and the inner key is the affector name. Inner
        /// dictionaries stay in place even after all their names are removed.
        /// </summary>
        Dictionary<GameObject, Dictionary<string, float>> rangeAffectors;
        Dictionary<GameObject, Dictionary<string, float>> distanceAffectors;
        Dictionary<GameObject, Dictionary<string, float>> sectorAffectors;


        public WeaponModifierService()
        {
            rangeAffectors = new Dictionary<GameObject, Dictionary<string, float>>();
            distanceAffectors = new Dictionary<GameObject, Dictionary<string, float>>();
            sectorAffectors = new Dictionary<GameObject, Dictionary<string, float>>();
        }

        /// <summary>
        /// Creates the object's inner dictionary on first use; a second call with the same name
        /// overwrites the value instead of stacking it.
        /// </summary>
        public void AddRangeAffector(GameObject gameObject, string name, float value)
        {
            if (rangeAffectors.ContainsKey(gameObject))
            {
                if (rangeAffectors[gameObject].ContainsKey(name))
                {
                    rangeAffectors[gameObject][name] = value;
                }
                else
                {
                    rangeAffectors[gameObject].Add(name, value);
                }
            }
            else
            {
                rangeAffectors.Add(gameObject, new Dictionary<string, float>() {
                    { name, value }
                });
            }
        }

        /// <summary>
        /// Removes the named affector from every object that has it; objects without it are
        /// untouched.
        /// </summary>
        public void RemoveRangeAffector(string name) 
        {
            foreach (var item in rangeAffectors)
            {
                if (item.Value.ContainsKey(name))
                {
                    item.Value.Remove(name);
                }
            }
        }

        /// <summary>
        /// Does nothing when the object or the name is absent.
        /// </summary>
        public void RemoveRangeAffector(GameObject gameObject, string name)
        {
            if (rangeAffectors.ContainsKey(gameObject))
            {
                if (rangeAffectors[gameObject].ContainsKey(name))
                {
                    rangeAffectors[gameObject].Remove(name);
                }
            }
        }

        /// <summary>
        /// Multiplies all values for the object, starting from 1: affectors 1.2 and 0.5 give 0.6.
        /// An object with no affectors returns 1.
        /// </summary>
        public float GetRangeEffector(GameObject gameObject)
        {
            float effect = 1.0f;

            if (rangeAffectors.ContainsKey(gameObject))
            {
                foreach (var affect in rangeAffectors[gameObject])
                {
                    effect *= affect.Value;
                }
            }

            return effect;
        }

        /// <summary>
        /// Same insert-or-replace rule as AddRangeAffector, applied to the distance table.
        /// </summary>
        public void AddDistanceAffector(GameObject gameObject, string name, float value)
        {
            if (distanceAffectors.ContainsKey(gameObject))
            {
                if (distanceAffectors[gameObject].ContainsKey(name))
                {
                    distanceAffectors[gameObject][name] = value;
                }
                else
                {
                    distanceAffectors[gameObject].Add(name, value);
                }
            }
            else
            {
                distanceAffectors.Add(gameObject, new Dictionary<string, float>() {
                    { name, value }
                });
            }
        }

        /// <summary>
        /// Same as the range version: clears this name on every object.
        /// </summary>
        public void RemoveDistanceAffector(string name)
        {
            foreach (var item in distanceAffectors)
            {
                if (item.Value.ContainsKey(name))
                {
                    item.Value.Remove(name);
                }
            }
        }

        /// <summary>
        /// Does nothing when the object or the name is missing.
        /// </summary>
        public void RemoveDistanceAffector(GameObject gameObject, string name)
        {
            if (distanceAffectors.ContainsKey(gameObject))
            {
                if (distanceAffectors[gameObject].ContainsKey(name))
                {
                    distanceAffectors[gameObject].Remove(name);
                }
            }
        }

        /// <summary>
        /// Product of the object's distance values, or 1 when there are none; values 2 and 2 give
        /// 4.
        /// </summary>
        public float GetDistanceEffector(GameObject gameObject)
        {
            float effect = 1.0f;

            if (distanceAffectors.ContainsKey(gameObject))
            {
                foreach (var affect in distanceAffectors[gameObject])
                {
                    effect *= affect.Value;
                }
            }

            return effect;
        }

        /// <summary>
        /// Insert-or-replace on the sector table.
        /// </summary>
        public void AddSectorAffector(GameObject gameObject, string name, float value)
        {
            if (sectorAffectors.ContainsKey(gameObject))
            {
                if (sectorAffectors[gameObject].ContainsKey(name))
                {
                    sectorAffectors[gameObject][name] = value;
                }
                else
                {
                    sectorAffectors[gameObject].Add(name, value);
                }
            }
            else
            {
                sectorAffectors.Add(gameObject, new Dictionary<string, float>() {
                    { name, value }
                });
            }
        }

        /// <summary>
        /// Removes the name from the sector entries of every object.
        /// </summary>
        public void RemoveSectorAffector(string name)
        {
            foreach (var item in sectorAffectors)
            {
                if (item.Value.ContainsKey(name))
                {
                    item.Value.Remove(name);
                }
            }
        }

        public void RemoveSectorAffector(GameObject gameObject, string name)
        {
            if (sectorAffectors.ContainsKey(gameObject))
            {
                if (sectorAffectors[gameObject].ContainsKey(name))
                {
                    sectorAffectors[gameObject].Remove(name);
                }
            }
        }

        /// <summary>
        /// Product of the object's sector values, or 1 when there are none; a single 0 makes the
        /// whole product 0.
        /// </summary>
        public float GetSectorffector(GameObject gameObject)
        {
            float effect = 1.0f;

            if (sectorAffectors.ContainsKey(gameObject))
            {
                foreach (var affect in sectorAffectors[gameObject])
                {
                    effect *= affect.Value;
                }
            }

            return effect;
        }
    }
}
