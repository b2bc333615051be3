/*
 * Debug console panel that lists entity names from database tables and teleports the player next
 * to a matching object in the streamed world. The constructor registers OnGUI and InitCallback
 * with the console. InitCallback fills the name lists, and OnGUI draws a collapsible list of
 * buttons for each category, each button calling Teleport. All state is static, so it is shared by
 * every instance and persists between panel openings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Entities.Player;
using SydaVio.Extensions;

namespace SydaVio.Main.Services
{
    public class TeleportDebugService : BaseService
    {
        /// <summary>
        /// Visibility toggles for each category: nature starts expanded, while buildings and
        /// enemies start collapsed.
        /// </summary>
        static bool natureVisibleFlag = true;
        static bool effectVisibleFlag = false;

        
        static List<string> buildingsList;
        static bool buildingsVisibleFlag;

        static List<string> enemiesList;
        static bool enemiesVisibleFlag;

        static List<string> natureList;

        static List<string> effectList;

        static UnityEngine.Vector2 ScrollEntityList;

        static string SelectEntityName = "";

        static float waitEntityTime = 0.0f;
        static int countCreate = 1;

        public TeleportDebugService()
        {
            MegaConsole.AddFunc("Teleport to object", OnGUI, InitCallback);
        }

        /// <summary>
        /// Reloads the lists from the buildings, enemies, nature and effects tables each time the
        /// panel is initialised. Only enemy names containing Entity are kept. It also resets the
        /// selection, the scroll position and the creation count.
        /// </summary>
        public int InitCallback()
        {
            buildingsList = new List<string>();
            buildingsList.AddRange(GameController.instance.database.GetTable("buildings").SectionNamesToArray());

            enemiesList = new List<string>();
            enemiesList.AddRange(GameController.instance.database.GetTable("enemies").SectionNamesToArray().Where( x => x.Contains("Entity")));

            natureList = new List<string>();
            natureList.AddRange(GameController.instance.database.GetTable("nature").SectionNamesToArray());

            effectList = new List<string>();
            effectList.AddRange(GameController.instance.database.GetTable("effects").SectionNamesToArray());

            SelectEntityName = "";
            ScrollEntityList = Vector2.zero;
            countCreate = 1;

            return 0;
        }
        private int OnGUI()
        {
            GUILayout.BeginVertical();

            // The scroll position is kept in a static field so it survives between GUI passes.
            ScrollEntityList = GUILayout.BeginScrollView(ScrollEntityList, GUILayout.Width(400));

            // Saved so the green highlight of a selected name can be undone right after its button
            // is drawn.
            Color glass2 = GUI.backgroundColor;

            natureVisibleFlag = GUILayout.Toggle(natureVisibleFlag, "nature");
            if (natureVisibleFlag)
            {
                for(int i = 0; i < natureList.Count; i++)
                {
                    if (SelectEntityName == natureList[i])
                        GUI.backgroundColor = Color.green;


                    if (GUILayout.Button(natureList[i]))
                    {
                        Teleport(natureList[i]);
                    }
                    GUI.backgroundColor = glass2;
                }
            }

            // Same pattern as the nature list above.
            buildingsVisibleFlag = GUILayout.Toggle(buildingsVisibleFlag, "buildings");
            if (buildingsVisibleFlag)
            {
                for (int i = 0; i < buildingsList.Count; i++)
                {
                    if (SelectEntityName == buildingsList[i])
                        GUI.backgroundColor = Color.green;


                    if (GUILayout.Button(buildingsList[i]))
                    {
                        Teleport(buildingsList[i]);
                    }
                    GUI.backgroundColor = glass2;
                }
            }

            enemiesVisibleFlag = GUILayout.Toggle(enemiesVisibleFlag, "enemies");
            if (enemiesVisibleFlag)
            {
                for (int i = 0; i < enemiesList.Count; i++)
                {
                    if (SelectEntityName == enemiesList[i])
                        GUI.backgroundColor = Color.green;


                    if (GUILayout.Button(enemiesList[i]))
                    {
                        Teleport(enemiesList[i]);
                    }
                    GUI.backgroundColor = glass2;
                }
            }


            GUILayout.EndScrollView();

            GUILayout.EndVertical();

            return 0;
        }

        public static string stringToEdit = "";

        /// <summary>
        /// Picks a random point in the world as the search origin, so repeated clicks can land at
        /// different objects with the same name. Nothing happens when no storage with that name is
        /// found.
        /// </summary>
        public void Teleport(string entityName)
        {
            UnityEngine.Vector3 pos = new UnityEngine.Vector3(UnityEngine.Random.Range(0, GameController.instance.worldFacade.worldSize), 0, UnityEngine.Random.Range(0, GameController.instance.worldFacade.worldSize)); 
            SpaceStorage storage = GameController.instance.streamController.FindNearestStorage(entityName, pos);

            if (storage != null)
            {
                Vector3 targetPosition = storage.GetPosition();
                CharacterEntity character = GameController.instance.playerEntity.GetCurrentCharacter();
                // The character is placed at the storage, the stream controller then teleports the
                // player transform there, and finally the character is moved to a free spot that
                // GetFreePlace finds near that position.
                character.transform.position = storage.GetPosition();
                GameController.instance.streamController.TeleportTargetTransform(GameController.instance.playerEntity.transform, targetPosition.x, targetPosition.y, targetPosition.z);
                character.transform.position = GameController.instance.worldTree.GetFreePlace(character.transform.position, 3f, 5f, 10, 0f);
            }

        }
    }
}
