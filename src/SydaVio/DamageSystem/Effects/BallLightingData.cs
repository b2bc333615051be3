/*
 * Holds the flight state of one ball lightning: its owner's transform, its target and a Bezier
 * curve between them. maxTime is the curve length divided by speed, so currentTime can run from 0
 * to maxTime. The curve ends above the target's position by its height divided by 1.5.
 * UpdateTarget rebuilds the curve from the owner's current position to the target's current one.
 */
using UnityEngine;

namespace SydaVio.DamageSystem.Effects
{
    public class BallLightingData
    {
        /// <summary>
        /// Владелец молние
        /// </summary>
        public Transform transform;

        public GameEntity target;

        public float currentTime;

        public float maxTime;

        public float speed;

        public Bezier bazier;

        public BallLightingData(Transform transform, GameEntity target, float speed)
        {
            this.transform = transform;

            this.target = target;

            this.currentTime = 0;

            this.maxTime = 0;

            this.speed = speed;

            Vector3 firstJub = transform.position;

            // Integer Random.Range excludes its maximum, so firstLevel x and z fall in 10..14 and
            // y in 3..6. secondLevel gets -15..14 for x and z and 0..11 for y.
            Vector3 firstLevel = new Vector3(UnityEngine.Random.Range(10, 15), UnityEngine.Random.Range(3, 7), UnityEngine.Random.Range(10, 15));

            Vector3 secondLevel = new Vector3(UnityEngine.Random.Range(-15, 15), UnityEngine.Random.Range(0, 12), UnityEngine.Random.Range(-15, 15));

            Vector3 first = new Vector3(transform.forward.x * firstLevel.x, firstLevel.y, transform.forward.z * firstLevel.z);

            // Vector3.up has zero x and z, so second reduces to (0, secondLevel.y, 0).
            Vector3 second = new Vector3(Vector3.up.x * secondLevel.x, secondLevel.y, Vector3.up.z * secondLevel.z);

            // A target height of 3 puts the end point 2 above the target's position.
            this.bazier = new Bezier(firstJub, first, second, target.cachedTransform.position + new Vector3(0, target.height / 1.5f, 0));

            // A 20-unit curve at speed 10 gives a maxTime of 2; a speed of 0 would make maxTime
            // infinite.
            this.maxTime = bazier.GetDistance() / speed;
        }

        public void UpdateTarget()
        {
            // The flattened forward vectors of owner and target serve as the curve's middle
            // points.
            Vector3 first = new Vector3(transform.forward.x, 0, transform.forward.z);

            Vector3 second = new Vector3(target.cachedTransform.forward.x, 0, target.cachedTransform.forward.z);

            this.bazier = new Bezier(transform.position, first, second, target.cachedTransform.position + new Vector3(0, target.height / 1.5f, 0));

            this.maxTime = bazier.GetDistance() / speed;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            BallLightingData ballLightingData = obj as BallLightingData;

            // Two instances are equal when they share the same owner transform and target GUID.
            // The exact-type check means a subclass instance never equals a base one.
            return transform == ballLightingData.transform && target.GUID == ballLightingData.target.GUID;
        }
    }
}
