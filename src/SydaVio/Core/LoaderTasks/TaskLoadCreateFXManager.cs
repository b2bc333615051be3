/*
 * Creates a scene GameObject named FXManager that carries an FXManager component, then finishes in
 * one Tick.
 */
using UnityEngine;
using SydaVio.Services;
namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadCreateFXManager : BaseLoaderTask
    {
        public override int Tick()
        {
	        GameObject go = new GameObject("FXManager");
	        go.AddComponent<FXManager>();
	        
            return 100;
        }
    }
}
