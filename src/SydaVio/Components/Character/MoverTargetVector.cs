/*
 * A fixed point as the goal, with no radius.
 */
using UnityEngine;

namespace SydaVio.Components.Character
{
    public class MoverTargetVector : MoverTarget
    {
        private readonly Vector3 position;

        public MoverTargetVector(Vector3 position, float distance) : base(distance)
        {
            this.position = position;
            Remember();
        }

        public override Vector3 GetPosition()
        {
            return position;
        }
    }
}
