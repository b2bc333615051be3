/*
 * Reads the global section of the shaders config table and pushes cloud map, cloud scale, cloud
 * speed and shadow colour into global shader values. It then switches every pooled object on and
 * straight off again, all in one Tick.
 */
using UnityEngine;
namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadCreatePhysics : BaseLoaderTask
    {
        public override int Tick()
        {
            IniSectionAccessor globalShadersAccessor = ConfigDatabase.instance.GetSection("shaders", "global");
            
            ShaderUtils.SetGlobalTexture("_CloudMap", globalShadersAccessor.GetString("CloudMap", ""));
            ShaderUtils.SetGlobalFloat("_CloudScale", globalShadersAccessor.GetFloat("CloudScale", 0f));
            ShaderUtils.SetGlobalFloat("_CloudSpeed", globalShadersAccessor.GetFloat("CloudSpeed", 0f));
            ShaderUtils.SetGlobalColor("_ShadowColor", globalShadersAccessor.GetColor("ShadowColor", new Color()));

            // Needs GameController.instance.pooler to be set already, as TaskLoadCreatePools does.
            // The pooled objects end deactivated.
            GameController.instance.pooler.ActivateAllObjects();

            GameController.instance.pooler.DeactivateAllObjects();

            return 100;
        }
    }
}
