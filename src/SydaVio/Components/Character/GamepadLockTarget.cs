/*
 * Picks and highlights one enemy as the locked target for the player's character. The enemy can
 * come from the right stick direction on a gamepad, from a left mouse click on an enemy, or from
 * enemies hit by damage this entity sent. Each frame OnUpdate searches by stick or mouse, then
 * drops the target once it is hidden, can't be attacked, is beyond the configured radius, or is
 * cancelled by the right stick button or Escape. OnDamageSended gathers hit enemies during the
 * frame, and OnLateUpdate picks one of them, preferring those ahead of the character. Directions
 * are compared as GetAngle bearings from 0 to 360, and InitTargetsList cuts these into sectors
 * that may wrap past 360.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SydaVio.Entities.Camera;
using SydaVio.Helpers;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Achievements;
using SydaVio.DamageSystem.Components;
using SydaVio.UI;
using SydaVio.DamageSystem;

namespace SydaVio.Components.Character
{
    /// <summary>
    /// Юнит, доступный для захвата
    /// </summary>
    public class Target
    {
        /// <summary>
        /// Angle is a GetAngle bearing in 0..360 from the owner, and Distance is in world units.
        /// Both are snapshots taken when the Target is built and are not refreshed.
        /// </summary>
        public GameEntity GameEntity;
        public float Angle;
        public float Distance;

        public Target(GameEntity gameEntity, float angle, float distance)
        {
            GameEntity = gameEntity;
            Angle = angle;
            Distance = distance;
        }
    }

    public class GamepadLockTarget : BaseComponent
    {
        /// <summary>
        /// Reused between gamepad searches; both lists are cleared at the start of each search.
        /// </summary>
        private readonly List<Target> avalibleTargets = new List<Target>();
        private readonly List<Target> targetsInSector = new List<Target>();
        /// <summary>
        /// Enemies hit by this entity's damage since the last OnLateUpdate. OnDamageSended fills it
        /// and OnLateUpdate empties it after a pick.
        /// </summary>
        private readonly List<GameEntity> enemies = new List<GameEntity>();
        /// <summary>
        /// Half-width in degrees of a search sector, so a sector spans 30 degrees around the stick
        /// or facing direction.
        /// </summary>
        private const float angle = 15f;
        /// <summary>
        /// Lock range in world units, read in Awake. With the 0 default, no enemy is found in range
        /// and a held target is cleared as soon as it is any distance away.
        /// </summary>
        private float radius;
        private GameEntity target;
        /// <summary>
        /// Previous target, kept only so the highlight can move from it to the new one.
        /// </summary>
        private GameEntity oldTarget;
        private float stickAngle;

        private IniDataAcessor config;

        public override void Awake()
        {
            base.Awake();
            config = GameController.instance.database.GetTable("heroes");

            radius = config.GetFloat("BaseSettings", "lockTargetDistance", 0f);
        }

        public override void OnUpdate()
        {
            if (!enabled) return;
            base.OnUpdate();

            if (GameController.instance.inputService.IsGamepad())
            {
                var lookValue = GameController.instance.inputService.GetLookValue();
                // The stick vector is rotated by the camera's angle so its bearing can be compared
                // with world-space enemy bearings.
                lookValue = lookValue.RotateAroundY(CameraEntity.current.angle);
                // Uses a 15-degree half-width, and if nothing lies there, two sectors shifted 7.5
                // degrees to each side.
                FindGamepadLockTarget(lookValue, angle, 7.5f);
            }
            else
            {
                FindMouseLockTarget();
            }

            // Checked after the search, so a target locked this frame is dropped at once if it
            // already fails a check. The right stick button and Escape act as a manual unlock.
            if (target != null
                && (!InteractionHelper.IsVisible(target) ||
                    GameController.instance.inputService.RightStickButtonWasPressed() ||
                    GameController.instance.inputService.GetKeyDown(KeyCode.Escape) ||
                    !InteractionHelper.IsAttackable(target, Entity)
                    || Vector3.Distance(target.cachedTransform.position, Entity.cachedTransform.position) > radius))
                Clear();
        }

        public override void OnLateUpdate()
        {
            base.OnLateUpdate();

            // Nothing was hit this frame, so the current target stays.
            if (enemies.Count == 0)
                return;

            // With several hits, an Enemy-layer hit inside the 15-degree sector around the
            // character's facing is preferred; otherwise the first hit is used.
            if (enemies.Count > 1)
            {
                var possibleTargets = new List<Target>(enemies.Count);
                for (int i = 0; i < enemies.Count; i++)
                {
                    if (enemies[i].gameObject.layer == LayerMask.NameToLayer("Enemy"))
                    {
                        possibleTargets.Add(new Target(enemies[i],
                                                       GetAngle(Vector3.left,
                                                                enemies[i].cachedTransform.position -
                                                                Entity.cachedTransform.position),
                                                       Vector3.Distance(enemies[i].cachedTransform.position,
                                                                        Entity.cachedTransform.position)));
                    }
                }

                // This local shadows the 15-degree constant, which is why the next call reaches
                // the constant through the class name.
                float angle = GetAngle(Vector3.left, Entity.cachedTransform.forward);
                var targetsInSectors = new List<Target>(InitTargetsList(possibleTargets, angle, GamepadLockTarget.angle));

                // The sector list keeps range order and then hit order, not distance. Example:
                // facing forward gives 270, the sector covers 255..285, and the first listed hit
                // in that range wins.
                GameEntity newTarget = targetsInSectors.Count > 0 ? targetsInSectors[0].GameEntity : enemies[0];

                SetTarget(newTarget);
            }
            else
            {
                // A single hit is locked without the layer or sector checks.
                SetTarget(enemies[0]);
            }

            // Emptied after the pick so hits do not carry over into the next OnLateUpdate.
            enemies.Clear();
        }

        /// <summary>
        /// Records Enemy-layer targets of damage this entity dealt. Hits are skipped when the
        /// source has no DamageEffectProcessor or has RocketSpell active, so those hits never
        /// change the lock.
        /// </summary>
        public void OnDamageSended(DamageBlock damageBlock)
        {
            if (damageBlock.GetTargetEntity().gameObject.layer != LayerMask.NameToLayer("Enemy"))
                return;

            DamageEffectProcessor deProcessor = damageBlock.sourceEntity.GetComponent<DamageEffectProcessor>();

            if (deProcessor != null && deProcessor.IsEffectActive("RocketSpell", false) == false)
                enemies.Add(damageBlock.GetTargetEntity());
        }

        private void FindGamepadLockTarget(Vector3 lookValue, float mainSectorAngle, float additionalSectorAngle)
        {
            // Stops when the right bumper is held or when both stick axes are within 0.4. This
            // dead zone keeps the current target while the stick rests.
            if (GameController.instance.inputService.RightBumperIsPressed() || !(Mathf.Abs(lookValue.x) > 0.4f) && !(Mathf.Abs(lookValue.z) > 0.4f)) return;

            // Only Enemy-layer entities within radius are candidates.
            var enemiesInRadius = RaycastHelper.GetEntitiesInRadius(Entity.cachedTransform.position, radius).Where(item => item.gameObject.layer == LayerMask.NameToLayer("Enemy"));
            avalibleTargets.Clear();
            targetsInSector.Clear();

            foreach (var enemy in enemiesInRadius)
            {
                avalibleTargets.Add(new Target(enemy, GetAngle(Vector3.left, enemy.cachedTransform.position - Entity.cachedTransform.position),
                                               Vector3.Distance(enemy.cachedTransform.position, Entity.cachedTransform.position)));
            }
            stickAngle = GetAngle(Vector3.left, lookValue);

            targetsInSector.AddRange(InitTargetsList(avalibleTargets, stickAngle, mainSectorAngle));
            // Distances are truncated to whole units before comparing. Enemies 2.1 and 2.9 away
            // therefore count as equal, and their relative order is not guaranteed.
            targetsInSector.Sort( (x, y) => ((int) x.Distance -  (int) y.Distance));
            // Fallback sectors are centred 7.5 degrees either side and are each 15 degrees wide,
            // widening the search to 22.5 degrees each way. Their overlap lies inside the main
            // sector, which was empty.
            if (targetsInSector.Count == 0)
            {
                targetsInSector.AddRange(InitTargetsList(avalibleTargets, stickAngle - additionalSectorAngle, mainSectorAngle));
                targetsInSector.AddRange(InitTargetsList(avalibleTargets, stickAngle + additionalSectorAngle, mainSectorAngle));
                targetsInSector.Sort( (x, y) => ((int) x.Distance -  (int) y.Distance));
            }

            if (targetsInSector.Count <= 0) return;
            // Takes the nearest candidate that passes CanEntityAttackMe against the GetSlot(-1)
            // entity. If none passes, the current target is kept.
            GameEntity slot = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(-1);
            for(int i = 0; i < targetsInSector.Count; i++)
            {
                if(targetsInSector[i].GameEntity.CanEntityAttackMe(slot))
                {
                    SetTarget(targetsInSector[i].GameEntity);
                    break;
                }
            }            
        }

        private void FindMouseLockTarget()
        {
            // Only a left-click press starts a new lock. Clicks on anything outside the Enemy
            // layer leave the current target alone.
            if (!GameController.instance.inputService.GetMouseButtonDown(0)) return;

            var hitObj = Helpers.RaycastHelper.RaycastTargetEntity(Input.mousePosition);
            if (hitObj == null || hitObj.layer != LayerMask.NameToLayer("Enemy"))
            {
                return;
            }
            // Same swap and highlight steps as SetTarget, applied to the entity behind the clicked
            // object.
            oldTarget = target;
            target = hitObj.GetGameEntity();

            if (target == oldTarget) return;

            if (target != null)
            {
                target.gameObject.ToggleHighlight(true,target.GetHighlightColor());
            }
            if (oldTarget != null) oldTarget.gameObject.ToggleHighlight(false);
        }

        /// <summary>
        /// Sphere-casts along direction from a point Entity.radius out from the centre, so the cast
        /// begins at the body's edge. The probe is 30% of the body radius, and the cast length is
        /// the combo moving distance from the slot config. Returns the first attackable entity hit,
        /// or null, and never changes the lock.
        /// </summary>
        public GameEntity GetTargetEntityInDistance(Vector3 direction)
        {
            var sphere = new Ray(Entity.cachedTransform.position + direction.normalized * Entity.radius, direction);
            var entities = SydaVio.Helpers.RaycastHelper.GetEntitiesOnSphereRay(
                                          sphere,
                                          Entity.GetComponent<PlayerManager>().
                                          GetSlot(-1).
                                          config.GetFloat("comboMovingDistance"),
                                          Entity.radius * 0.3f,
                                          Entity,
                                          -0.5f);

            entities = entities.Where(x=> InteractionHelper.IsAttackable(x,Entity)).ToArray();

            if (entities.Length > 0)
            {
                return entities[0];
            }

            return (null);
        }

        /// <summary>
        /// Removes the highlight and forgets both the current and previous targets; OnUpdate calls
        /// this when an unlock condition holds.
        /// </summary>
        public void Clear()
        {
            if (target != null) target.gameObject.ToggleHighlight(false);
            target = null;
            oldTarget = null;
        }

        /// <summary>
        /// Passing null unlocks and removes the old highlight. The early return matters when the
        /// entity is the current target: without it, the highlight would be switched on and then
        /// straight off.
        /// </summary>
        public void SetTarget(GameEntity entity)
        {
            oldTarget = target;
            target = entity;
            if (target == oldTarget) return;

            if (target != null)
            {
                target.gameObject.ToggleHighlight(true, target.GetHighlightColor());
            }
            if (oldTarget != null)
            {
                oldTarget.gameObject.ToggleHighlight(false);
            }
        }

        /// <summary>
        /// Signed angle from vec1 to vec2 around world up, shifted by 180 into 0..360. With vec1 =
        /// left, left gives 180, forward 270 and back 90. Right gives 360 because the cross product
        /// is zero and the sign stays positive.
        /// </summary>
        public static float GetAngle(Vector3 vec1, Vector3 vec2)
        {
            float angle = Vector3.Angle(vec1, vec2);
            return angle * (Vector3.Dot(Vector3.up, Vector3.Cross(vec1, vec2)) < 0 ? -1 : 1) + 180;
        }

        /// <summary>
        /// Gathers targets whose Angle lies within angle1 ± angle2, splitting the range where it
        /// crosses 360 or 0, then drops targets that are not visible. Example: centre 350 with
        /// half-width 15 gives ranges 0..5, 350..360 and 335..350; centre 5 gives 5..20, 350..360
        /// and 0..5.
        /// </summary>
        private static IEnumerable<Target> InitTargetsList(List<Target> avalible, float angle1, float angle2)
        {
            var vec1 = new Vector2(angle1, angle1 + angle2);
            var vec2 = new Vector2(angle1, angle1 - angle2);
            var vec3 = Vector2.zero;
            var vec4 = Vector2.zero;

            // Upper end past 360: vec1 becomes the wrapped part from 0, and vec3 covers the centre
            // up to 360.
            if (vec1.y > 360f)
            {
                vec1.x = 0;
                vec1.y = vec1.y - 360f;
                vec3.x = angle1;
                vec3.y = 360;
            }
            // Lower end below 0: vec2 becomes the wrapped part up to 360, and vec4 covers 0 up to
            // the centre.
            if (vec2.y < 0f)
            {
                vec2.x = vec2.y + 360;
                vec2.y = 360;
                vec4.x = 0;
                vec4.y = angle1;
            }
            var vectors = new List<Vector2> { vec1, vec2 };
            // vec3 and vec4 stay zero unless a wrap happened, and their zero upper end marks them
            // as unused.
            if (vec3.y > 0f) vectors.Add(vec3);
            if (vec4.y > 0f) vectors.Add(vec4);

            var targetsInSector = new List<Target>();

            foreach (var vector in vectors)
            {
                targetsInSector.AddRange(CutOffByAngle(vector, avalible));
            }

            targetsInSector.RemoveAll(elem => (!InteractionHelper.IsVisible(elem.GameEntity)));
            return targetsInSector;
        }

        /// <summary>
        /// Keeps targets whose Angle lies in the closed range between the two components, in either
        /// order, so (350, 335) means 335..350.
        /// </summary>
        private static IEnumerable<Target> CutOffByAngle(Vector2 vec, IEnumerable<Target> avalible)
        {
            var targetsInSector = new List<Target>();
            foreach (var target in avalible)
            {
                if (vec.x > vec.y)
                {
                    if (target.Angle >= vec.y && target.Angle <= vec.x) targetsInSector.Add(target);
                }
                else if (target.Angle >= vec.x && target.Angle <= vec.y) targetsInSector.Add(target);
            }
            return targetsInSector;
        }

        public GameEntity GetTarget()
        {
            return target;
        }
    }
}
