/*
 * A thrown projectile that follows a parabolic arc to a landing point. Shoot picks that point,
 * either a raycast target's position or the given point, derives the flight time as distance over
 * speed, and fixes the coefficients of a quadratic height curve in normalised time. MoveToTarget
 * steps toward the curve point for the elapsed fraction of that time. OnFixedUpdate ends the
 * flight near the end of that time by running Catch, which applies the weapon's damage at the
 * landing position, swaps effects and plays a sound, and then destroys the grenade. Explotion
 * shows a pooled explosion effect for a short time.
 */
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Main.Services;
using System.Collections;
using UnityEngine;

namespace SydaVio.Components.Weapons {
    public class Grenade : Bullet {
        protected Vector3 targetPoint = Vector3.zero;
        /// <summary>
        /// These are the coefficients of y(t) = a·t² + b·t + c for t in 0..1; Shoot sets them.
        /// </summary>
        private float aValue = 0f;
        private float bValue = 0f;
        private float cValue = 0f;
        private float percentTime = 0f;

        private Vector3 begin;

        public override void Shoot(GameEntity sourceEntity, Weapon weapon, float speed, float offset, Vector3 targetPoint, bool useRaucast, bool redirect=false) {
            startPosition = GetPosition();
            transform.parent = Entities.Camera.CameraEntity.mainCamera.transform.parent;

            this.speed = speed;
            this.sourceEntity = sourceEntity;
            this.weapon = weapon;
            this.isCollided = false;

            GameEntity target = null;
            if(useRaucast)
                target = HasTarget();
            this.targetPoint = target != null ? target.cachedTransform.position : targetPoint;

            // Flight time comes from the straight-line distance: 20 units at speed 10 gives 2
            // seconds.
            maxTime = Vector3.Distance(this.targetPoint, cachedTransform.position) / speed;
            currentTime = 0;
            aValue = offset;
            // With c as the start height and b = -a - (start - target height), y(0) is the start
            // height and y(1) = a + b + c is the target height. For example, start 2, target 0 and
            // offset -4 give b = 2, and the arc peaks at t = 0.25 at a height of 2.25.
            bValue = -offset - (cachedTransform.position.y - this.targetPoint.y);
            cValue = cachedTransform.position.y;
            percentTime = 0f;
            isStarted = true;
            InitLayers();

            begin = cachedTransform.position;

            var effects = weapon.config.GetStringArray("fx_effects");
            if(effects != null && effects.Length > 0) {
                GameController.Service<FXService>().AttachEffects(gameObject, sourceEntity.config.GetString("fxBank", ""), effects);
            }
        }

        public override void MoveToTarget() {
            currentTime += Time.deltaTime;
            percentTime = Mathf.Clamp01(currentTime / maxTime);

            // The lerp runs from the current position, not the start, and its result only sets a
            // heading; the actual move is speed times frame time along that heading.
            float stepX = Mathf.Lerp(cachedTransform.position.x, targetPoint.x, percentTime);
            float stepZ = Mathf.Lerp(cachedTransform.position.z, targetPoint.z, percentTime);
            float stepY = aValue * Mathf.Pow(percentTime, 2) + bValue * percentTime + cValue;

            var targetPos = new Vector3(stepX, stepY, stepZ);
            direction = (targetPos - cachedTransform.position).normalized;
            cachedTransform.position += direction * speed * Time.deltaTime;
        }

        public override void OnFixedUpdate() {
            base.OnFixedUpdate();

            if (!isStarted)
                return;

            // The flight ends once 99% of the computed time has passed. contactTerrain is true
            // only around Catch so that damage is applied, and it is cleared before the grenade is
            // destroyed.
            if (percentTime >= .99f) {
                isStarted = false;
                isCollided = false;
                contactTerrain = true;
                Catch();
                contactTerrain = false;
                EntityFactory.Destroy(this, false);
            }

            // Spins 15 degrees about the local z axis on each fixed step.
            cachedTransform.Rotate(new Vector3(0, 0, 1), 15f);
        }

        /// <summary>
        /// Editor gizmo that draws the same height curve from begin in steps of 0.01.
        /// </summary>
        private void OnDrawGizmos() {
            Vector3 prevPoint = begin;
            for (float t = 0.01f; t <= 1f; t += 0.01f) {
                float x = Mathf.Lerp(begin.x, targetPoint.x, t);
                float z = Mathf.Lerp(begin.z, targetPoint.z, t);
                float y = aValue * Mathf.Pow(t, 2) + bValue * t + cValue;
                Vector3 position = new Vector3(x, y, z);
                Gizmos.DrawLine(prevPoint, position);
                prevPoint = position;
            }
        }

        protected override void Catch() {
            // This runs on the game controller instead of on this grenade, so the coroutine
            // continues independent of the grenade's lifetime.
            GameController.instance.StartCoroutine(Explotion());
            var effects = weapon.config.GetStringArray("fx_effects");
            if (effects != null && effects.Length > 0) {
                GameController.Service<FXService>().DeattachEffects(gameObject, sourceEntity.config.GetString("fxBank", ""), effects);
            }

            if (contactTerrain) {
                weapon.ApplyDamage(cachedTransform.position);
            }

            GameController.Service<FXService>().AttachEffects(gameObject, sourceEntity.config.GetString("fxBank", ""), weapon.config.GetStringArray("on_terrain_contact_effects"));
            GameController.Service<FXService>().DeattachEffects(gameObject, sourceEntity.config.GetString("fxBank", ""), weapon.config.GetStringArray("on_terrain_contact_effects"));
            cachedTransform.rotation = Quaternion.identity;
            sourceEntity.cachedTransform.AudioPostEvent(weapon.config.GetString("doneAudio", "Play_Spell_Throw_Hit"));
        }



        protected virtual IEnumerator Explotion() {
            // With no "explotion_fx" key configured, no explosion effect is shown.
            if (weapon.config.GetString("explotion_fx", null) == null) {
                yield break;
            }

            GameObject obj = GameController.instance.pooler.Fetch(weapon.config.GetString("explotion_fx", ""));
            obj.transform.position = cachedTransform.position;
            // The pooled object stays inactive for one frame after positioning, is then activated,
            // reparented and reset to no rotation, and goes back to the pool after 3 seconds.
            obj.gameObject.SetActive(false);

            yield return null;

            obj.gameObject.SetActive(true);
            obj.transform.parent = Entities.Camera.CameraEntity.mainCamera.transform.parent;
            obj.transform.rotation = Quaternion.identity;

            yield return new WaitForSeconds(3f);

            GameController.instance.pooler.Release(obj);
        }
    }
}
