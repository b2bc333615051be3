/*
 * Moves its entity each step toward a MoverTarget or along an input vector, adds any external
 * force, and applies the motion through the CharacterController or straight to the transform. A
 * target always comes before input: setting one clears the input and rebuilds the waypoints, and
 * Stop clears target, waypoints and input together. Step runs in FixedUpdate, or in Update when
 * MoveToUpdate is set. A moving entity turns to face its velocity and drops its rotate target; an
 * idle one turns toward that target. OnUpdate also counts the time spent stopped and drives the
 * animator's "move" and "turn" floats.
 */
using System.Collections.Generic;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.Components.Character
{
    // Moves its entity to a target (or by an input vector) at its speed, through the CharacterController when it has one,
    // turning to the way it goes; standing, it turns to its rotate target.
    public class Mover : BaseComponent, IMover
    {
        // Rotation multipliers (the byte "mult" of SetRotateTarget): 0 is the normal speed, rotateLocking turns at once.
        public const byte rotateLocking = byte.MaxValue;
        /// <summary>
        /// These multiply the config rotationSpeed in RotateTowards: at 720 the fast value gives
        /// 2880 degrees per second, while 0 and 1 both give the normal speed because of
        /// Mathf.Max(1, mult).
        /// </summary>
        public const byte alertedRotationSpeed = 2;
        public const byte fastRotationSpeed = 4;

        /// <summary>
        /// A waypoint closer than this on the ground plane is dropped; the final goal uses
        /// IsTargetReached instead.
        /// </summary>
        private const float waypointDistance = 0.4f;

        /// <summary>
        /// When set and the animator has "turn", RotateTowards writes a signed turn amount, which
        /// UpdateAnimator eases back to 0 once no rotate target is left.
        /// </summary>
        public bool rotateAnimated;

        // Turns the input (radians), as a dizzy effect does.
        public float rotateInputOffset;

        // Moves in Update instead of FixedUpdate (set by the moves that the animation drives frame by frame).
        public bool MoveToUpdate;

        public bool isPathfindingEnabled = true;

        /// <summary>
        /// Null when the object has none; Move then shifts the transform directly, with no gravity.
        /// </summary>
        protected CharacterController characterController;

        protected Animator animator;

        protected MoverTarget currentTarget;

        /// <summary>
        /// Index 0 is the next point; reached points are removed from the front.
        /// </summary>
        protected readonly List<Vector3> waypoints = new List<Vector3>();

        protected Vector3 input;

        private bool autoRotate = true;

        /// <summary>
        /// Keyed by name, so adding the same name again replaces its factor instead of stacking it.
        /// </summary>
        private readonly Dictionary<string, float> speedAffectors = new Dictionary<string, float>();

        /// <summary>
        /// Negative means no override and GetSpeed falls back to GetDefaultSpeed; SetSpeed clamps
        /// to 0 or more, so only ResetSpeed makes it negative.
        /// </summary>
        private float speed = -1f;

        private float moveType;

        private float levelSpeedModifier;

        private bool useSimpleMove = true;

        private bool collisionEnabled = true;

        /// <summary>
        /// Builds up from gravity while the controller is airborne and returns to 0 on the ground.
        /// </summary>
        private float fallSpeed;

        private Vector3 externalForce;

        /// <summary>
        /// Seconds left for the external force; with the default 0 the force lasts one step.
        /// </summary>
        private float externalTimeout;

        private bool hasExternalForce;

        private bool hasRotateTarget;

        private Quaternion rotateTarget;

        private Transform rotateTransform;

        private float rotateMult;

        private bool isMoving;

        /// <summary>
        /// Seconds since the last step that moved, counted in OnUpdate.
        /// </summary>
        private float stopTime;

        private float forwardAmount;

        /// <summary>
        /// Animator "move" values per rounded move type; a missing or short array falls back to 1 +
        /// moveType.
        /// </summary>
        private float[] limiters;

        public override void Awake()
        {
            base.Awake();
            characterController = GetComponent<CharacterController>();
            animator = GetComponent<Animator>();
            limiters = Entity.config.GetFloatArray("limiter");
            rotateAnimated = Entity.config.GetBool("rotateAnimated", false);
        }

        public override void OnReset()
        {
            base.OnReset();
            Stop();
            StopExternalForces();
            ResetSpeed();
            ResetMoveType();
            hasRotateTarget = false;
            stopTime = 0f;
        }

        public void AddSpeedAffector(string name, float value)
        {
            speedAffectors[name] = value;
        }

        public void RemoveSpeedAffector(string name)
        {
            speedAffectors.Remove(name);
        }

        // The config speed, scaled by the details of a mech.
        public float GetDefaultSpeed()
        {
            float value = Entity.config.GetFloat("moverSpeed", 1f);
            MechMakerComponent mechMaker = GetComponent<MechMakerComponent>();
            float scale = mechMaker != null ? mechMaker.GetFullSpeedModifer() : 0f;
            // With no MechMakerComponent or a modifier of 0 or less, the config speed stands;
            // moverSpeed 2 with modifier 1.5 gives 3.
            return scale > 0f ? value * scale : value;
        }

        public float GetSpeed()
        {
            return speed >= 0f ? speed : GetDefaultSpeed();
        }

        public void SetSpeed(float value)
        {
            speed = Mathf.Max(0f, value);
        }

        public void ResetSpeed()
        {
            speed = -1f;
        }

        // What it moves at: its speed, the level modifier and every speed affector.
        public float GetModifiedSpeed()
        {
            // The level modifier adds a fraction and the affectors multiply: speed 3, level 0.2
            // and one affector of 0.5 give 3 × 1.2 × 0.5 = 1.8.
            float value = GetSpeed() * (1f + levelSpeedModifier);
            foreach (float affector in speedAffectors.Values)
            {
                value *= affector;
            }
            return value;
        }

        public void SetLevelSpeedModifier(float value)
        {
            levelSpeedModifier = value;
        }

        public float GetLevelSpeedModifier()
        {
            return levelSpeedModifier;
        }

        public void SetMoveType(float value)
        {
            moveType = value;
        }

        public float GetMoveType()
        {
            return moveType;
        }

        public void ResetMoveType()
        {
            moveType = 0f;
        }

        public void SetUseSimpleMove(bool flag)
        {
            useSimpleMove = flag;
            // Clears the built-up fall speed so a mode change starts with no downward motion.
            fallSpeed = 0f;
        }

        public void DisableCollision()
        {
            // Besides the controller flag, this makes Move skip the controller and move the
            // transform directly.
            collisionEnabled = false;
            if (characterController != null)
            {
                characterController.detectCollisions = false;
            }
        }

        public void EnableCollision()
        {
            collisionEnabled = true;
            if (characterController != null)
            {
                characterController.detectCollisions = true;
            }
        }

        // The input is a velocity in units of speed: its length scales the speed.
        public void SetInput(Vector3 vec, bool autoRotate = true)
        {
            input = vec;
            // The length is kept, not normalized: an input of length 0.5 moves at half the
            // modified speed.
            input.y = 0f;
            this.autoRotate = autoRotate;
        }

        public Vector3 GetInput()
        {
            return input;
        }

        public virtual void AddTarget(GameObject obj, float mdistance = 0.4f)
        {
            SetTarget(new MoverTargetTransform(obj.transform, mdistance));
        }

        public virtual void AddTarget(Transform[] objs, float mdistance = 0.4f)
        {
            SetTarget(new MoverArrayTarget(objs, mdistance));
        }

        public virtual void AddTarget(Vector3 target, float mdistance = 0.4f)
        {
            SetTarget(new MoverTargetVector(target, mdistance));
        }

        protected virtual void SetTarget(MoverTarget target)
        {
            currentTarget = target;
            // Clearing the input means that once the target is reached and Stop runs, the entity
            // stays put instead of resuming old input.
            input = Vector3.zero;
            BuildRoute();
        }

        // The points passed before the goal: those of an array target, the last one first.
        protected virtual void BuildRoute()
        {
            waypoints.Clear();
            MoverArrayTarget array = currentTarget as MoverArrayTarget;
            if (array != null)
            {
                Transform[] points = array.GetPoints();
                // Stops before index 0 so the goal itself is no waypoint: four points give
                // waypoints p3, p2, p1, then the goal p0, and one point gives none.
                for (int i = points.Length - 1; i > 0; i--)
                {
                    waypoints.Add(points[i].position);
                }
            }
        }

        public MoverTarget GetTarget()
        {
            return currentTarget;
        }

        public bool IsHaveTarget()
        {
            return currentTarget != null;
        }

        public virtual bool IsGoodRequest()
        {
            return true;
        }

        public bool IsMoving()
        {
            return isMoving;
        }

        public virtual void Stop()
        {
            // The rotate target and the external force survive a stop.
            currentTarget = null;
            waypoints.Clear();
            input = Vector3.zero;
        }

        public float GetStopTime()
        {
            return stopTime;
        }

        public void ResetStopTime()
        {
            stopTime = 0f;
        }

        public void SetExternalForce(Vector3 force, float timeout = 0f)
        {
            externalForce = force;
            externalTimeout = timeout;
            hasExternalForce = true;
        }

        public void StopExternalForces()
        {
            hasExternalForce = false;
            externalForce = Vector3.zero;
        }

        public void SetRotateTarget(Quaternion rotation, byte mult = 0)
        {
            SetRotateTarget(rotation, (float)mult);
        }

        public void SetRotateTarget(Transform target, byte mult = 0)
        {
            rotateTransform = target;
            hasRotateTarget = target != null;
            rotateMult = mult;
        }

        public void SetRotateTarget(Vector3 target, byte mult = 0)
        {
            SetRotateTarget(target, (float)mult);
        }

        public void SetRotateTarget(Vector3 target, float mult)
        {
            Vector3 direction = target - Entity.cachedTransform.position;
            direction.y = 0f;
            // A point at the entity's own spot on the ground plane is ignored, and any earlier
            // rotate target stays.
            if (direction.sqrMagnitude > 1e-6f)
            {
                SetRotateTarget(Quaternion.LookRotation(direction), mult);
            }
        }

        public void SetRotateTarget(Quaternion rotation, float mult)
        {
            // Dropping the transform makes RotateToTarget use this fixed rotation.
            rotateTransform = null;
            rotateTarget = rotation;
            rotateMult = mult;
            hasRotateTarget = true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (MoveToUpdate)
            {
                Step(Time.deltaTime);
            }
            // isMoving comes from the latest Step, whichever loop ran it.
            if (isMoving)
            {
                stopTime = 0f;
            }
            else
            {
                stopTime += Time.deltaTime;
            }
            UpdateAnimator();
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            if (!MoveToUpdate)
            {
                Step(Time.deltaTime);
            }
        }

        // The place it heads for now: the next waypoint, else the target.
        protected virtual Vector3 GetMovePoint()
        {
            // Called only while currentTarget is set.
            return waypoints.Count > 0 ? waypoints[0] : currentTarget.GetPosition();
        }

        protected bool IsTargetReached()
        {
            Vector3 delta = currentTarget.GetPosition() - Entity.cachedTransform.position;
            delta.y = 0f;
            // Planar: a target 1.3 away with radius 0.5, own radius 0.5 and distance 0.4 gives 0.3
            // < 0.4, so it is reached; at 3 away it gives 2 and is not.
            return delta.magnitude - currentTarget.GetRadius() - Entity.radius < currentTarget.GetDistance();
        }

        protected virtual void Step(float dt)
        {
            Vector3 velocity = Vector3.zero;
            bool rotateToMove = true;
            if (currentTarget != null)
            {
                // Several close waypoints can be dropped in one step.
                while (waypoints.Count > 0 && PlanarDistance(waypoints[0]) < waypointDistance)
                {
                    waypoints.RemoveAt(0);
                }
                if (waypoints.Count == 0 && IsTargetReached())
                {
                    Stop();
                }
                else
                {
                    Vector3 direction = GetMovePoint() - Entity.cachedTransform.position;
                    direction.y = 0f;
                    velocity = direction.normalized * GetModifiedSpeed();
                    if (waypoints.Count == 0)
                    {
                        // Slows the last approach so the step does not pass the point half the
                        // stop distance inside the reach line: direction 0.75, own radius 0.5,
                        // target radius 0 and distance 0.4 leave 0.05, so at dt 0.02 the speed is
                        // capped at 2.5.
                        float left = direction.magnitude - currentTarget.GetRadius() - Entity.radius - currentTarget.GetDistance() * 0.5f;
                        velocity = Vector3.ClampMagnitude(velocity, Mathf.Max(0f, left) / Mathf.Max(dt, 1e-5f));
                    }
                }
            }
            else if (input.sqrMagnitude > 1e-6f)
            {
                // The offset is in radians and Euler wants degrees, so it is converted before
                // turning the input around Y.
                Vector3 direction = rotateInputOffset != 0f ? Quaternion.Euler(0f, rotateInputOffset * Mathf.Rad2Deg, 0f) * input : input;
                velocity = direction * GetModifiedSpeed();
                rotateToMove = autoRotate;
            }
            // Measured before the external force, so a pushed idle entity still counts as stopped
            // for stopTime and the animator.
            isMoving = velocity.sqrMagnitude > 1e-6f;
            if (hasExternalForce)
            {
                velocity += externalForce;
                externalTimeout -= dt;
                if (externalTimeout <= 0f)
                {
                    StopExternalForces();
                }
            }
            // Also runs at zero velocity while the controller is airborne, so gravity keeps
            // pulling; without a controller a zero velocity skips Move.
            if (velocity.sqrMagnitude > 1e-8f || (characterController != null && !characterController.isGrounded))
            {
                Move(velocity * dt, dt);
            }
            if (isMoving && rotateToMove)
            {
                // This velocity already holds any external force, so a push while walking bends
                // the facing.
                Vector3 look = velocity;
                look.y = 0f;
                if (look.sqrMagnitude > 1e-6f)
                {
                    // Moving drops the rotate target, so it must be set again after the move to
                    // take effect.
                    hasRotateTarget = false;
                    RotateTowards(Quaternion.LookRotation(look), 0f, dt);
                }
            }
            else if (hasRotateTarget)
            {
                RotateToTarget(dt);
            }
        }

        private void Move(Vector3 motion, float dt)
        {
            if (characterController != null && collisionEnabled && characterController.enabled)
            {
                // With gravity -9.81 and dt 0.02 the fall speed grows by about 0.196 per airborne
                // step and resets on landing.
                fallSpeed = characterController.isGrounded ? 0f : fallSpeed + Physics.gravity.y * dt;
                motion.y += fallSpeed * dt;
                characterController.Move(motion);
            }
            else
            {
                Entity.cachedTransform.position += motion;
            }
        }

        private void RotateToTarget(float dt)
        {
            Quaternion goal = rotateTarget;
            if (rotateTransform != null)
            {
                Vector3 direction = rotateTransform.position - Entity.cachedTransform.position;
                direction.y = 0f;
                // Standing on the target's spot, the rotate target is dropped instead of turning
                // to a random way.
                if (direction.sqrMagnitude < 1e-6f)
                {
                    hasRotateTarget = false;
                    return;
                }
                goal = Quaternion.LookRotation(direction);
            }
            // Cleared once reached, so a Transform target is no longer followed after the entity
            // faces it.
            if (RotateTowards(goal, rotateMult, dt))
            {
                hasRotateTarget = false;
            }
        }

        // Turns at the config rotation speed times mult; true when the rotation is reached.
        private bool RotateTowards(Quaternion goal, float mult, float dt)
        {
            Transform t = Entity.cachedTransform;
            float angle = Quaternion.Angle(t.rotation, goal);
            // At rotationSpeed 720 with mult 0 and dt 0.02 the step is 14.4 degrees; rotateLocking
            // turns the whole angle at once.
            float step = mult >= rotateLocking ? angle : Entity.config.GetFloat("rotationSpeed", 720f) * Mathf.Max(1f, mult) * dt;
            if (rotateAnimated && animator != null && Entity.IsAnimatorParameterExists("turn"))
            {
                float side = Mathf.Sign(Vector3.Cross(t.forward, goal * Vector3.forward).y);
                // A goal to the right gives a positive cross y; 45 degrees gives 0.5, and 90 or
                // more clamps to ±1.
                animator.SetFloat("turn", Mathf.Clamp(side * angle / 90f, -1f, 1f));
            }
            t.rotation = Quaternion.RotateTowards(t.rotation, goal, step);
            // The 0.5 degree slack lets a turn count as done despite float error.
            return angle <= step + 0.5f;
        }

        private void UpdateAnimator()
        {
            if (animator == null)
            {
                return;
            }
            float goal = 0f;
            if (isMoving)
            {
                // The move type is rounded and held to 0–15, so 1.6 picks limiter 2.
                int index = Mathf.Clamp(Mathf.RoundToInt(moveType), 0, 15);
                goal = limiters != null && index < limiters.Length ? limiters[index] : 1f + moveType;
            }
            // Eases toward the goal at a factor of deltaTime × 10, about 0.17 per frame at 60 fps.
            forwardAmount = Mathf.Lerp(forwardAmount, goal, Mathf.Clamp01(Time.deltaTime * 10f));
            if (Entity.IsAnimatorParameterExists("move"))
            {
                animator.SetFloat("move", forwardAmount);
            }
            // Only when no rotate target is left; while one is active RotateTowards writes "turn"
            // itself.
            if (!hasRotateTarget && rotateAnimated && Entity.IsAnimatorParameterExists("turn"))
            {
                animator.SetFloat("turn", Mathf.Lerp(animator.GetFloat("turn"), 0f, Mathf.Clamp01(Time.deltaTime * 10f)));
            }
        }

        private float PlanarDistance(Vector3 point)
        {
            Vector3 delta = point - Entity.cachedTransform.position;
            delta.y = 0f;
            return delta.magnitude;
        }
    }
}
