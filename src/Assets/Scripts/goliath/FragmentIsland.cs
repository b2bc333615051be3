using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.goliath
{
    // An island of the fragment map as the map prefab describes it; IslandEntity reads it on Awake.
    public class FragmentIsland : MonoBehaviour
    {
        /// <summary>
        /// Plain prefab data: nothing in this class reads or checks these fields.
        /// </summary>
        public GameObject mainBase;
        public GameObject hero;
        public string worldName;
        /// <summary>
        /// Starts as an empty list, not null, when the prefab names no neighbours.
        /// </summary>
        public List<FragmentIsland> nearestIslands = new List<FragmentIsland>();
        public string islandSize;
        public string guid;
        public string islandType;
        public string fragmentName;
        public string fragmentWheather;
        public string fragmentСomplexity;
        public int fragmentMinTemperature;
        public int fragmentMaxTemperature;
    }
}
