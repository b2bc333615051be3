/*
 * Follows a Transform, caching its latest position so that the goal and the route point stay valid
 * after the Transform is destroyed.
 */
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Components.Character
{
    public class MoverTargetTransform : MoverTarget
    {
        private readonly Transform target;

        private Vector3 last;

        public MoverTargetTransform(Transform target, float distance) : base(distance)
        {
            this.target = target;
            // Set before Remember, which reads the position through GetPosition.
            last = target.position;
            Remember();
        }

        // A destroyed target keeps its last known place.
        public override Vector3 GetPosition()
        {
            if (target != null)
            {
                last = target.position;
            }
            return last;
        }

        public override float GetRadius()
        {
            // 0 when the target is destroyed or has no GameEntity.
            GameEntity entity = target != null ? target.gameObject.GetGameEntity() : null;
            return entity != null ? entity.radius : 0f;
        }
    }
}
