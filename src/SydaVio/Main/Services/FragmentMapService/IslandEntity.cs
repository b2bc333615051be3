/*
 * A clickable island icon on the fragment map. Awake copies its world and fragment data from a
 * FragmentIsland on the same GameObject, and the other methods swap the Image sprite to show open,
 * closed and selected states. Sprites are looked up in the texture database by file names built
 * from islandSize and islandType. Click starts travel through MegaConsole.TravelToWorld with
 * worldName and guid. Availability starts false, yet Awake shows the open sprite until SetAvalible
 * is called.
 */
using Assets.Scripts.goliath;
using SydaVio.Main.Helpers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.Main.Services.FragmentMapService
{
    public class IslandEntity : MonoBehaviour
    {
        public RectTransform rectTransform { get; private set; }

        public GameObject mainBase { get; private set; }
        public GameObject hero { get; private set; }

        public string guid;
        private string islandSize;
        public string islandType;
        public string fragmentName;
        public string fragmentСomplexity;
        public string weatherInfo;
        public int fragmentMinTemperature;
        public int fragmentMaxTemperature;

        public string worldName { get; private set; }
        public List<FragmentIsland> nearestIslands { get; private set; }

        public bool isSelected { get; private set; }

        private bool isAvalible;
        private Image image;

        private Color oldColor;

        /// <summary>
        /// This fixed price is returned by GetCost, and nothing in this class changes it.
        /// </summary>
        private int crystalCost = 5;
        /// <summary>
        /// This folder is the prefix for every island sprite. For example, size small and type
        /// forest give data/textures/icons/Islands/small_forest_island_open.png, while closed
        /// sprites omit the type, as in small_island_close.png.
        /// </summary>
        private string path = "data/textures/icons/Islands/";

        /// <summary>
        /// Requires Image, RectTransform and FragmentIsland components on this GameObject, and
        /// image must be set before oldColor is read from it.
        /// </summary>
        public void Awake()
        {
            image = GetComponent<Image>();
            rectTransform = GetComponent<RectTransform>();

            var fragmentIsland = GetComponent<FragmentIsland>();
            mainBase = fragmentIsland.mainBase;
            hero = fragmentIsland.hero;
            worldName = fragmentIsland.worldName;
            nearestIslands = fragmentIsland.nearestIslands;
            oldColor = image.color;

            islandSize = fragmentIsland.islandSize;
            guid = fragmentIsland.guid;
            islandType = fragmentIsland.islandType;
            fragmentName = fragmentIsland.fragmentName;
            weatherInfo = fragmentIsland.fragmentWheather;
            fragmentСomplexity = fragmentIsland.fragmentСomplexity;
            fragmentMinTemperature = fragmentIsland.fragmentMinTemperature;
            fragmentMaxTemperature = fragmentIsland.fragmentMaxTemperature;
            image.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(path + islandSize + "_" + islandType + "_island_open.png");
        }

        public void Click()
        {
            MegaConsole.TravelToWorld(worldName, guid);
        }


        public int GetCost()
        {
            return crystalCost;
        }

        /// <summary>
        /// Chooses the selected variant that matches availability: open islands keep their type in
        /// the file name, while closed ones use only the size.
        /// </summary>
        public void Select()
        {
            image.sprite = IsAvalible() ? GameFacadeSingleton.Instance.textureDatabase.GetSprite(path +
                                 islandSize + "_" + islandType + "_island_selected.png") : GameFacadeSingleton.Instance.textureDatabase.GetSprite(path +
                                     islandSize + "_island_close_selected.png");
            isSelected = true;
        }

        public void Deselect()
        {
            if (IsAvalible())
            {
                image.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(path +
                                 islandSize + "_" + islandType + "_island_open.png");
            }
            else
            {
                image.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(path +
                                     islandSize + "_island_close.png");
            }
            isSelected = false;
        }

        /// <summary>
        /// Sets the unselected sprite without changing isSelected, so calling it on a selected
        /// island shows the plain sprite while isSelected stays true.
        /// </summary>
        public void SetAvalible(bool flag)
        {
            isAvalible = flag;

            if (flag)
            {
                image.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(path +
                                 islandSize + "_" + islandType + "_island_open.png");
            }
            else
            {
                image.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(path +
                                     islandSize + "_island_close.png");
            }
        }

        public bool IsAvalible()
        {
            return isAvalible;
        }
    }
}
