/*
 * Loader tasks that each pass one scattering step to the world facade's scatter generator. The
 * steps are scattering points and background over the room distribution, registering textures with
 * the terrain generator and flushing its prototypes, drawing textures, and pairing portals.
 * TaskLoadDrawTextures is the only task spread over several ticks: it draws one index per tick and
 * reports progress below 100 until its final passes run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaVio.WorldGenerator;
using SydaVio.WorldGenerator.Utils;
using SydaVio.Helpers;
using UnityEngine;
using SydaVio.Services;

namespace SydaVio.Core.LoaderTasks
{
    //\ingroup Loaders
    //! Класс TaskLoadScatterPoints - загрузчика игровых ресурсов.
    /*!
        Загружает и заносит в список объекты типа ScatterPoints.
    */
    public class TaskLoadScatterPoints : BaseLoaderTask
    {
        public override int Tick()
        {
            GameController.instance.worldFacade.scatterGenerator.ScatterPoints(GameController.instance.worldFacade.roomDistribution);
            return 100;
        }
    }


    //\ingroup Loaders
    //! Класс TaskLoadScatterBackground - загрузчика игровых ресурсов.
    /*!
        Загружает и заносит в список объекты типа ScatterBackground.
    */
    public class TaskLoadScatterBackground : BaseLoaderTask
    {
        public override int Tick()
        {
            GameController.instance.worldFacade.scatterGenerator.ScatterBackground(GameController.instance.worldFacade.roomDistribution);            
            return 100;
        }
    }

    //\ingroup Loaders
    //! Класс TaskLoadRegisterTextures - загрузчика игровых ресурсов.
    /*!
        Регистрирует эти текстуры.
    */
    public class TaskLoadRegisterTextures : BaseLoaderTask
    {
        public override int Tick()
        {
            GameController.instance.worldFacade.scatterGenerator.RegisterTextures(GameController.instance.worldFacade.roomDistribution, GameController.instance.worldFacade.terrainGenerator);
            GameController.instance.worldFacade.terrainGenerator.FlushPrototypes();
            return 100;
        }
    }

    //\ingroup Loaders
    //! Класс TaskLoadDrawTextures - загрузчика игровых ресурсов.
    /*!
        Запекает текстуры.
    */
    public class TaskLoadDrawTextures : BaseLoaderTask
    {
        /// <summary>
        /// Stays negative until the first tick, which calls DrawTexturesStart and stores the number
        /// of indexed draw steps it returns.
        /// </summary>
        int taskCount = -1;
        int currentIndex = 0;

        public override int Tick()
        {
            var wmgr = GameController.instance.worldFacade;

            if (taskCount < 0)
            {
                DebugProfileTimer.StaticStart("DRAW TEXTURES START");
                this.taskCount = wmgr.scatterGenerator.DrawTexturesStart(wmgr.roomDistribution, wmgr.terrainGenerator);
                DebugProfileTimer.StaticResult();
                DebugProfileTimer.StaticStart("DRAW TEXTURES");
            }

            // Runs once per tick with the current index; the first tick runs step 0 right after
            // DrawTexturesStart. If that call returned 0, step 0 still runs once before the task
            // finishes.
            wmgr.scatterGenerator.DrawTextures(wmgr.roomDistribution, wmgr.terrainGenerator, currentIndex);

            currentIndex++;

            // After the last index, the remaining passes run within this same tick in a fixed
            // order: objects, masks, details, then DrawTexturesStop.
            if (currentIndex >= taskCount)
            {
                DebugProfileTimer.StaticResult();

                DebugProfileTimer.StaticStart("DRAW TEXTURES ON OBJECTS");
                wmgr.scatterGenerator.DrawTexturesOnObjects(wmgr.roomDistribution, wmgr.terrainGenerator);
                DebugProfileTimer.StaticResult();

                DebugProfileTimer.StaticStart("DRAW MASKS");
                wmgr.scatterGenerator.DrawMasks(wmgr.roomDistribution, wmgr.terrainGenerator);
                DebugProfileTimer.StaticResult();

                DebugProfileTimer.StaticStart("DRAW DETAILS");
                wmgr.scatterGenerator.DrawDetails(wmgr.roomDistribution, wmgr.terrainGenerator);
                DebugProfileTimer.StaticResult();

                DebugProfileTimer.StaticStart("DRAW ROADS");
                DebugProfileTimer.StaticResult();

                DebugProfileTimer.StaticStart("DRAW TEXTURES STOP");
                wmgr.scatterGenerator.DrawTexturesStop(wmgr.roomDistribution, wmgr.terrainGenerator);
                DebugProfileTimer.StaticResult();
                return 100;
            }
            else
            {
                // Progress stays between 0 and 98 while steps remain. For example, with 10 steps,
                // after the fourth tick currentIndex is 4 and the task reports floor(0.4 * 99) =
                // 39.
                return Mathf.FloorToInt(currentIndex / (float)taskCount * 99.0f);
            }
        }
    }

    //\ingroup Loaders
    //! Класс TaskLoadLinkPortals - загрузчика игровых ресурсов.
    /*!
        Привязывает порталы между собой попарно в случайном порядке.
    */
    public class TaskLoadLinkPortals : BaseLoaderTask
    {
        public override int Tick()
        {
            ScatterGeneratorObject[] result_array = GameController.instance.worldFacade.scatterGenerator.GetAllDatas();
            List<ScatterGeneratorObject> full_list = new List<ScatterGeneratorObject>();

            for (var i = 0; i < result_array.Length; i++)
            {
                ScatterGeneratorObject obj = result_array[i];
                if (obj.id == "PortalEntity")
                {
                    full_list.Add(obj);
                }
            }
            
            // Shuffles by sorting on random keys, then links neighbours in pairs. Each portal in a
            // pair gets link_x and link_z set to the other portal's position, with its 2D y stored
            // as z. With an odd count, the last portal after the shuffle gets no link keys.
            System.Random rand = new System.Random();
            full_list = full_list.OrderBy(c => rand.Next()).ToList();
            for (var i = 0; i + 1 < full_list.Count; i += 2)
            {
                Vector2 pos3 = full_list[i + 1].position;
                Vector2 pos1 = full_list[i + 0].position;
                full_list[i + 0].data.Add("link_x", pos3.x);
                full_list[i + 0].data.Add("link_z", pos3.y);

                full_list[i + 1].data.Add("link_x", pos1.x);
                full_list[i + 1].data.Add("link_z", pos1.y);
            }

            return 100;
        }
    }
}
