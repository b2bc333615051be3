/*
 * Tests whether a target lies within a horizontal cone in front of a source. IsPointHitted
 * measures the flat angle between a forward vector and the direction to one point. Both
 * CheckHitEntity overloads first apply an optional distance cut-off. They then test the target's
 * centre and points around its radius, so a target whose edge pokes into the cone still counts.
 */
using SydaVio.Core;
using SydaVio.Interfaces;
using UnityEngine;
using SydaVio.Extensions;
using System.Collections.Generic;

namespace SydaVio.Helpers {
    public static class HitHelper
    {
        /// <summary>
        /// Heights are zeroed, so only the XZ angle counts. sectorAngle is the half-width: 45
        /// accepts points up to 45 degrees either side of forward, a 90-degree wedge. Clamping
        /// keeps Acos from receiving values pushed just past ±1 by rounding.
        /// </summary>
        public static bool IsPointHitted(Vector3 position, Vector3 forward, Vector3 targetPosition, float sectorAngle) {
            var thisPos = targetPosition - position;
            thisPos.y = 0;
            forward.y = 0; 
            var dot = Vector3.Dot(forward, thisPos);
            var acos = Mathf.Acos(Mathf.Clamp(dot / (thisPos.magnitude * forward.magnitude), -1, 1));
            var angle = acos * Mathf.Rad2Deg;
            return angle <= sectorAngle && angle >= -sectorAngle;
        }

        public static bool CheckHitEntity(GameEntity sourceEntity, GameEntity targetEntity, float sectorAngle, float sectorDistance = -1, int countSteps = 10)
        { 
        
            // A sectorDistance of zero or less, such as the default -1, turns the distance check
            // off.
            if (sectorDistance > 0 && sectorDistance < sourceEntity.GetEffectiveDistance(targetEntity.gameObject))
            { 
                return false;
            }

            List<Vector3> targets = new List<Vector3>(new Vector3[]{targetEntity.transform.position});
            int steps = countSteps;
            // With the default 10 steps the step is 36 degrees and a takes 1, 37, ... 325. That
            // gives 10 rim points plus the centre, 11 tests in all.
            int deltaAngle = Mathf.RoundToInt(360f / steps);


            for (int a = 1; a < 360; a += deltaAngle) {
                // Each rim offset starts at the target's radius along X and is passed to
                // RotateAroundY with the angle a.
                Vector3 pos = new Vector3(targetEntity.radius, 0, 0);
                pos = pos.RotateAroundY(a);
                targets.Add(pos + targetEntity.transform.position);
            }

            foreach(Vector3 target in targets)
                if (IsPointHitted(sourceEntity.transform.position, sourceEntity.transform.forward, target, sectorAngle)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test from a free position and direction instead of the source entity's transform;
        /// the distance is measured from the target to that position.
        /// </summary>
        public static bool CheckHitEntity(Vector3 position, Vector3 direction, GameEntity targetEntity, float sectorAngle, float sectorDistance = -1, int countSteps = 10)
        { 
        
            if (sectorDistance > 0 && sectorDistance < targetEntity.GetEffectiveDistanceToVec(position))
            { 
                return false;
            }

            List<Vector3> targets = new List<Vector3>(new Vector3[] { targetEntity.transform.position });
            int steps = countSteps;
            int deltaAngle = Mathf.RoundToInt(360f / steps);


            for (int a = 1; a < 360; a += deltaAngle)
            {
                Vector3 pos = new Vector3(targetEntity.radius, 0, 0);
                pos = pos.RotateAroundY(a);
                targets.Add(pos + targetEntity.transform.position);
            }

            foreach(Vector3 target in targets)
                if (IsPointHitted(position, direction, target, sectorAngle))
                {
                    return true;
                }

            return false;
        }
    }
}
