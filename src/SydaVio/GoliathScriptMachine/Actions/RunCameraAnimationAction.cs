/*
 * Script node that loads the class named by "type", creates an instance of it and sets that
 * instance as the current camera's animation.
 */
using SydaVio.Core;
using SydaVio.Entities.Camera;
using UnityEngine;
using SydaVio.Components;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class RunCameraAnimationAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            string animationName = this.GetValueMeta("type") as string;
            if(!string.IsNullOrEmpty(animationName))
            {
                var animationType = CodeLoader.instance.LoadClass(animationName);
                // The class needs a public parameterless constructor; a class that is not a
                // CameraPositionAnimation yields null.
                var animation = System.Activator.CreateInstance(animationType) as CameraPositionAnimation;
                CameraEntity.current.SetAnimation(animation);
            }
        }
    }
}
