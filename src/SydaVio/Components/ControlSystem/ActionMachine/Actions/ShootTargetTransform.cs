/*
 * Aim source that follows a transform, reading its current world position each time GetPosition is
 * called.
 */
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    class ShootTargetTransform : ShootTarget
    {
        public ShootTargetTransform(Transform target)
        {
            this.target = target;
        }

        public override Vector3 GetPosition()
        {
            return this.target.position;
        }

        private Transform target;
    }
}
