/*
 * Each LateUpdate builds a follow pose from the target, or from the player when no target is set:
 * a look point targetHeight above it, seen from a distance and pitch that zoom interpolates, from
 * a direction that angle sets. Stacked bosses in reach pull the look point and distance outward
 * through a blend that fades in and out. The pose goes to the current animation when there is one,
 * otherwise straight to the transform, and a fading random shake is added on top and taken off
 * again the next frame.
 */
using System.Collections.Generic;
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Entities.Camera
{
    // The game camera: sits on the scene's main camera, follows its target entity at angle (radians around Y), zoom
    // (0..1, near..far) and targetHeight, hands its pose to the current animation, frames stacked bosses nearby, shakes,
    // and sets the image effects (DepthOfFieldScatter, Blur) of its camera.
    public class CameraEntity : BaseEntity
    {
        public const float minDistance = 6f;
        public const float maxDistance = 24f;
        public const float minPitch = 35f;
        public const float maxPitch = 60f;
        public const float shakeDuration = 0.4f;
        public const float shakePower = 0.3f;
        // A stacked boss is framed while it stands within this reach of the point the camera looks at.
        public const float bossReach = 50f;

        public static CameraEntity current;
        public static UnityEngine.Camera _camera;

        /// <summary>
        /// Awake sets the cache to this object's camera; while it is null, the first read falls
        /// back to Camera.main.
        /// </summary>
        public static UnityEngine.Camera mainCamera
        {
            get
            {
                if (_camera == null)
                {
                    _camera = UnityEngine.Camera.main;
                }
                return _camera;
            }
        }

        /// <summary>
        /// angle is in radians: at 0 the camera sits on the -Z side of the look point and faces +Z.
        /// </summary>
        public float angle;
        public float zoom = 0.5f;
        public float targetHeight = 1f;

        private Transform target;
        private CameraPositionAnimation currentAnimation;
        private readonly List<GameEntity> bosses = new List<GameEntity>();
        private Vector3 bossPoint;
        private float bossBlend;
        private float shakeTimeout;
        private Vector3 shakeOffset;
        private bool dofEnabled;
        private float dofFocalLength;
        private float dofFocalSize;
        private float dofAperture;

        public override void Awake()
        {
            base.Awake();
            current = this;
            _camera = GetComponent<UnityEngine.Camera>();
            var dof = GetComponent<DepthOfFieldScatter>();
            if (dof != null)
            {
                dofEnabled = dof.enabled;
                dofFocalLength = dof.focalLength;
                dofFocalSize = dof.focalSize;
                dofAperture = dof.aperture;
            }
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
            // Last frame's shake is taken off first, so shakes never pile up in the pose that the
            // follow code and animations start from.
            cachedTransform.position -= shakeOffset;
            shakeOffset = Vector3.zero;

            Transform followed = target;
            if (followed == null && GameController.instance != null && GameController.instance.playerEntity != null)
            {
                followed = GameController.instance.playerEntity.cachedTransform;
            }
            Vector3 needPosition = cachedTransform.position;
            Quaternion needRotation = cachedTransform.rotation;
            if (followed != null)
            {
                Vector3 look = followed.position + Vector3.up * targetHeight;
                // With zoom 0.5 the distance is 15 and the pitch 47.5 degrees, turned into radians
                // for Sin and Cos.
                float distance = Mathf.Lerp(minDistance, maxDistance, zoom);
                float pitch = Mathf.Lerp(minPitch, maxPitch, zoom) * Mathf.Deg2Rad;
                GameEntity boss = NearestBoss(look);
                if (boss != null)
                {
                    bossPoint = boss.cachedTransform.position + Vector3.up * targetHeight;
                    // A boss's radius pushes the camera back at once, but only while that boss is
                    // in reach.
                    distance += boss.radius;
                }
                // bossBlend moves toward 1 with a boss in reach and toward 0 without one, at one
                // per second of unscaled time; bossPoint keeps the last boss position so the
                // framing can fade out after the boss is gone.
                bossBlend = Mathf.Clamp01(bossBlend + (boss != null ? 1f : -1f) * Time.unscaledDeltaTime);
                if (bossBlend > 0f)
                {
                    // At full blend the camera looks at the midpoint between the look point and
                    // the boss and backs off by half their distance: a boss 20 units away adds 10.
                    distance += bossBlend * Vector3.Distance(look, bossPoint) * 0.5f;
                    look = Vector3.Lerp(look, (look + bossPoint) * 0.5f, bossBlend);
                }
                Vector3 forward = new Vector3(-Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                // The distance splits into distance·cos(pitch) behind the look point and
                // distance·sin(pitch) up: at 15 units and 47.5 degrees about 10.1 back and 11.1
                // up.
                needPosition = look - forward * (distance * Mathf.Cos(pitch)) + Vector3.up * (distance * Mathf.Sin(pitch));
                needRotation = Quaternion.LookRotation(look - needPosition);
            }

            // The animation is held in a local, so if its Update replaces it through SetAnimation,
            // the new one is not returned when the old one reports done.
            CameraPositionAnimation running = currentAnimation;
            if (running != null)
            {
                if (running.Update(cachedTransform, needPosition, needRotation) && running == currentAnimation)
                {
                    ReturnAnimation();
                }
            }
            else
            {
                cachedTransform.position = needPosition;
                cachedTransform.rotation = needRotation;
            }

            if (shakeTimeout > 0f)
            {
                shakeTimeout -= Time.deltaTime;
                // The shake shrinks linearly from shakePower to zero over shakeDuration; its
                // countdown uses scaled time, so it doesn't run out while the time scale is zero.
                shakeOffset = UnityEngine.Random.insideUnitSphere * shakePower * Mathf.Clamp01(shakeTimeout / shakeDuration);
                cachedTransform.position += shakeOffset;
            }
        }

        private GameEntity NearestBoss(Vector3 point)
        {
            bosses.RemoveAll(x => x == null);
            GameEntity nearest = null;
            // Only bosses within bossReach of the look point count, and the nearest of them is
            // framed.
            float nearestDistance = bossReach;
            foreach (GameEntity boss in bosses)
            {
                float distance = Vector3.Distance(point, boss.cachedTransform.position);
                if (distance <= bossReach && (nearest == null || distance < nearestDistance))
                {
                    nearest = boss;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        public void SetTargetEntity(GameObject entity)
        {
            target = entity != null ? entity.transform : null;
        }

        // The camera looks at the middle of the entity it follows.
        public void LoadForEntity(GameObject entity)
        {
            var gameEntity = entity.GetComponent<GameEntity>();
            targetHeight = gameEntity != null ? gameEntity.height * 0.5f : 1f;
        }

        // The animation replaces the current one (which is stopped) and drives the camera until ReturnAnimation
        // or until its Update returns true.
        public void SetAnimation(CameraPositionAnimation animation)
        {
            // The old animation is stopped before the new one starts, so its effects, such as the
            // blur, are off before the new one sets its own.
            ReturnAnimation();
            currentAnimation = animation;
            if (animation != null)
            {
                animation.Start();
            }
        }

        // Stops the current animation; the camera follows its target again.
        public void ReturnAnimation()
        {
            // currentAnimation is cleared before Stop runs, so a Stop that calls ReturnAnimation
            // again finds nothing left to stop.
            CameraPositionAnimation animation = currentAnimation;
            currentAnimation = null;
            if (animation != null)
            {
                animation.Stop();
            }
        }

        public void Shake()
        {
            shakeTimeout = shakeDuration;
        }

        public void StackBoss(GameEntity boss)
        {
            if (!bosses.Contains(boss))
            {
                bosses.Add(boss);
            }
        }

        public void UnstackBoss(GameEntity boss)
        {
            bosses.Remove(boss);
        }

        public void EnableCustomDOF(float focalLength, float focalSize, float aperture)
        {
            EnableCustomDOF(null, focalLength, focalSize, aperture);
        }

        /// <summary>
        /// Nothing happens when the camera has no DepthOfFieldScatter; the settings stay until
        /// ResetEffects.
        /// </summary>
        public void EnableCustomDOF(Transform focus, float focalLength, float focalSize, float aperture)
        {
            var dof = GetComponent<DepthOfFieldScatter>();
            if (dof != null)
            {
                dof.enabled = true;
                dof.focalTransform = focus;
                dof.focalLength = focalLength;
                dof.focalSize = focalSize;
                dof.aperture = aperture;
            }
        }

        // Back to the gameplay look: the scene's depth of field focused on the player's dof point, no blur.
        public void ResetEffects()
        {
            var dof = GetComponent<DepthOfFieldScatter>();
            if (dof != null)
            {
                dof.enabled = dofEnabled;
                dof.focalTransform = GameController.instance != null && GameController.instance.playerEntity != null ? GameController.instance.playerEntity.dofTransform : null;
                dof.focalLength = dofFocalLength;
                dof.focalSize = dofFocalSize;
                dof.aperture = dofAperture;
            }
            var blur = GetComponent<Blur>();
            if (blur != null)
            {
                blur.enabled = false;
            }
        }
    }
}
