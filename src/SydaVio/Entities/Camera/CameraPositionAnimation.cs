/*
 * Base camera animation with empty hooks: Update returns true at once, and Stop resets effects on
 * the current camera entity.
 */
using UnityEngine;

namespace SydaVio.Entities.Camera
{
    public class CameraPositionAnimation
    {
        public virtual bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
        {
            return true;
        }

        public virtual void Stop()
        {
           CameraEntity.current.ResetEffects();
        }

        public virtual void Start()
        {
        }
    }
}
