/*
 * Aim source fixed at a point given at construction; GetPosition returns that same position on
 * every call.
 */
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    class ShootTargetVector : ShootTarget
    {
        public ShootTargetVector(Vector3 target)
        {
            this.target = target;
        }

        public override Vector3 GetPosition()
        {
            return this.target;
        }

        private Vector3 target;
    }
}
