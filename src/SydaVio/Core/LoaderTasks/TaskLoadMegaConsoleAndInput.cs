/*
 * Initialises MegaConsole and creates the InputService stored on GameController, finishing in one
 * Tick.
 */
using UnityEngine;
using SydaVio.Main.Helpers;
using SydaVio.Libs.Input;
namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadMegaConsoleAndInput : BaseLoaderTask
    {
        public override int Tick()
        {
            MegaConsole.Init();
            
            GameController.instance.inputService = new InputService();
            
            return 100;
        }
    }
}
