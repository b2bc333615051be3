/*
 * Casts a line-shaped lightning attack in a chosen horizontal direction. With a gamepad,
 * OnStartRunning picks the direction from the move stick and a nearby target. With a mouse, a
 * prepare phase runs first: PrepareStart, then PrepareUpdate calling SelectUpdate each frame, then
 * PrepareStop. During it a pooled "spell_line" marker follows the aim, and PrepareStop keeps the
 * marker's forward as the direction. The animation's "punch" event starts the Start coroutine on
 * GameController, which spawns the effect and sends trigger contacts to Collision for a short
 * window, while Update reports the action finished as soon as the effect is spawned.
 */
using UnityEngine;
using System.Collections;
using SydaVio.Extensions;
using SydaVio.Libs.Input;
using SydaVio.Entities.Camera;
using SydaVio.Helpers;
using SydaVio.Core;
using System;
using System.Collections.Generic;
using SydaVio.Entities.Effects;

namespace SydaVio.Components.ControlSystem.SpellActions {
    public class LightingSpell : SpellAction {
        private float prepareTimeout;
        private GameObject sector;
        private Vector3 direction;
        /// <summary>
        /// Last look-stick vector above the dead zone, kept so the marker holds its aim after the
        /// stick is let go.
        /// </summary>
        private Vector3 oldLook;
        /// <summary>
        /// Read once when the spell is built and used by NeedPrepare and OnStartRunning;
        /// SelectUpdate asks the input service again each frame.
        /// </summary>
        private bool isGamepad;
        /// <summary>
        /// Set by Start right after the effect spawns; Update returns it, so the action ends before
        /// the hit window and cleanup have run.
        /// </summary>
        private bool isSpellEnd;
        /// <summary>
        /// Objects already hit in this cast; OnStartRunning creates a new list, so each target can
        /// be damaged once per cast.
        /// </summary>
        private List<GameObject> damaged;
        private float radius;

        public LightingSpell(string name, string path, Entities.Player.CharacterEntity characterEntity) 
            : base(name, path, characterEntity) {
            // The weapon name comes from mechMakerComponent using the "lightingSpellWeapon" key,
            // the config's detail_type and its "weapon" value; Collision sends this weapon's
            // damage block 0.
            weapon = characterEntity.gameObject.LoadWeaponByName(
                this.mechMakerComponent.GetConfigDetailStringValue("lightingSpellWeapon", this.config.GetString("detail_type", ""), config.GetString("weapon", "")),
                config.GetString("weaponPath", ""));

            radius = mechMakerComponent.GetConfigDetailFloatValue("lightingSpellRadius", config.GetString("detail_type", ""), config.GetFloat("radius", 0f));

            isGamepad = GameController.instance.inputService.IsGamepad();
        }

        public override void OnStartRunning() {
            isSpellEnd = false;
            this.AddSelfEffect();

            animator.CrossFadeIfExist(config.GetString("animationName", ""), 0.0f);

            damaged = new List<GameObject>();

            // The stick vector is turned by the camera angle into world space; if the stick is
            // idle the character's facing is used instead. A target within radius and the "sector"
            // value (default 0.5) is then searched, and with none the aim point is 20 units ahead;
            // the result is flattened to y = 0.
            if (isGamepad) {
                Vector3 move = InputService.adaptiveControll.Move();
                move = move.RotateAroundY(CameraEntity.current.angle);
                move.Normalize();

                Vector3 forward = InputService.adaptiveControll.IsMove() ? move : characterEntity.cachedTransform.forward;
                GameEntity target = characterEntity.gameObject.FindSpellTargetAdvanced(forward, this.radius, this.config.GetFloat("sector", 0.5f));

                Vector3 position = target == null ? characterEntity.cachedTransform.position + forward * 20.0f : target.cachedTransform.position;

                direction = position - characterEntity.cachedTransform.position;
                direction.y = 0f;
                direction.Normalize();
            }
            else {
                // Here direction is the marker forward stored by PrepareStop; SelectUpdate turned
                // the mouse aim 90° before giving it to the marker, and this -90° turn undoes
                // that.
                direction = Quaternion.Euler(0f, -90f, 0f) * direction;
            }

            Quaternion quaternion = Quaternion.LookRotation(direction);
            this.mover.SetRotateTarget(quaternion, 1);

            this.AddSelfEffect();
            this.AddDuringEffect();

            base.OnStartRunning();
        }

        public override void OnEvent(object data) {
            string eventStr = data as string;
            if (!string.IsNullOrEmpty(eventStr)) {
                if (eventStr == "punch") {
                    // direction is copied into the coroutine at this moment, so later changes to
                    // the field do not affect this cast.
                    GameController.instance.StartCoroutine(this.Start(direction));
                }
            }
        }

        public override void OnStopRunning() {
            this.RemoveDuringEffect();

            base.OnStopRunning();
        }

        public override bool Update() {
            return isSpellEnd;
        }

        #region Приготовление к заклинанию

        /// <summary>
        /// Only mouse input goes through aiming; gamepad aim is taken in OnStartRunning.
        /// </summary>
        public override bool NeedPrepare() {
            return !isGamepad;
        }

        public override void PrepareStart() {
            if (config.GetBool("useSlowMotion", false)) {
                Time.timeScale = 0.2f;
            }

            // With no "prepareTimeout" in the config the value is -1, so the first PrepareUpdate
            // already returns -1.
            this.prepareTimeout = config.GetFloat("prepareTimeout", -1f);
            this.SelectSpell();
        }

        public override void PrepareStop() {
            Time.timeScale = 1f;
            if (sector != null) {
                this.direction = sector.transform.forward;
                GameController.instance.pooler.Release(sector);
                this.sector = null;
            }
        }

        /// <summary>
        /// Returns -1 when the timeout runs out, 1 once SelectUpdate sees the select input
        /// released, else 0. Unscaled time keeps slow motion from stretching it: 3 s stays 3 real
        /// seconds at timeScale 0.2.
        /// </summary>
        public override int PrepareUpdate() {
            this.prepareTimeout -= Time.unscaledDeltaTime;
            if (this.prepareTimeout <= 0f) {
                return -1;
            }

            return this.SelectUpdate() ? 1 : 0;
        }

        #endregion

        #region "Заготовка" направления атаки

        public bool SelectUpdate() {
            if (sector == null) {
                // Without a marker there is nothing to turn; only the release of the select input
                // is reported.
                return !InputService.adaptiveControll.IsSelectSpell();
            }

            sector.transform.position = this.characterEntity.cachedTransform.position;

            if (GameController.instance.inputService.IsGamepad()) {
                Vector3 look = GameController.instance.inputService.GetLookValue();
                // 0.3 is a squared length, so the stick must be pushed about 0.55 of its travel
                // before the aim changes.
                if (look.sqrMagnitude > 0.3f) {
                    this.oldLook = look;
                }

                if (this.oldLook.sqrMagnitude > 0.3f) {
                    // Slerp clamps its factor to 1, so at 60 fps (factor about 1.7) the marker
                    // snaps to the aim; in slow motion the scaled deltaTime gives about 0.33 and
                    // it turns over a few frames.
                    sector.transform.rotation = Quaternion.Slerp(sector.transform.rotation,
                        Quaternion.LookRotation(this.oldLook.RotateAroundY(CameraEntity.current.angle)), Time.deltaTime * 100f);
                }
            }
            else {
                // Aim runs from the character to where the mouse ray meets the terrain, flattened
                // and normalized.
                direction = RaycastHelper.RaycastTerrain(Input.mousePosition) -
                    this.characterEntity.cachedTransform.position;
                direction.y = 0f;
                direction.Normalize();

                // The marker is rotated 90° away from the aim; OnStartRunning turns the stored
                // direction back.
                direction = Quaternion.Euler(0f, 90f, 0f) * direction;
                sector.transform.rotation = Quaternion.Slerp(sector.transform.rotation,
                    Quaternion.LookRotation(direction), Time.deltaTime * 100f);
            }

            return !InputService.adaptiveControll.IsSelectSpell();
        }

        public void SelectSpell() {
            // The marker is parented to the player's parent at its local origin; SelectUpdate then
            // puts it on the character each frame.
            this.sector = GameController.instance.pooler.Fetch("spell_line", true);
            this.sector.transform.parent = GameController.instance.playerEntity.transform.parent;
            this.sector.transform.localPosition = Vector3.zero;
            this.sector.transform.localRotation = Quaternion.identity;
            this.sector.SetActive(true);

            UnityEngine.Projector projector = sector.GetComponentInChildren<UnityEngine.Projector>();
            projector.aspectRatio = -5f;
            projector.transform.localPosition = new Vector3(-10f, 0f, 0f);
        }

        #endregion

        private IEnumerator Start(Vector3 direction) {
            Quaternion rotation = Quaternion.LookRotation(direction);

            GameObject fxGameobject = GameController.instance.pooler.Fetch(config.GetString("prefabName", ""), true);
            fxGameobject.transform.parent = CameraEntity.current.cachedTransform.parent;
            // The effect starts 3 units up and 2.5 units ahead of the character's facing, while
            // its rotation follows the direction argument.
            fxGameobject.transform.position = this.characterEntity.cachedTransform.position + Vector3.up * 3.0f + this.characterEntity.cachedTransform.forward * 2.5f;
            fxGameobject.transform.rotation = rotation;

            SpellCollider spellCollider = fxGameobject.AddComponent<SpellCollider>();
            ParticleSystem[] particleSystems = fxGameobject.GetComponentsInChildren<ParticleSystem>();
            // Clear, a tiny Simulate step and Play restart every particle system from its start on
            // the pooled object.
            for (int i = 0; i < particleSystems.Length; ++i) {
                particleSystems[i].Clear(true);
                particleSystems[i].Simulate(0.0001f, true, true);
                particleSystems[i].Play(true);
            }

            isSpellEnd = true;

            // Contacts count only from 0.7 s to 1.0 s after spawning; then emission stops, and
            // live particles can finish before the object is released 5 s later.
            yield return new WaitForSeconds(0.7f);

            spellCollider.collisionTriggerStay = this.Collision;

            yield return new WaitForSeconds(0.3f);

            spellCollider.collisionTriggerStay = null;

            for (int i = 0; i < particleSystems.Length; ++i) {
                particleSystems[i].Stop(true);
            }

            yield return new WaitForSeconds(5f);

            // The added SpellCollider is removed before the object goes back to the pool.
            UnityEngine.Object.Destroy(spellCollider);

            GameController.instance.pooler.Release(fxGameobject);
        }

        private void Collision(GameObject gameObject) {
            if (damaged.Contains(gameObject)) {
                return;
            }

            GameEntity gameEntity = gameObject.GetGameEntity();
            if (gameEntity == characterEntity || gameEntity == null) {
                return;
            }

            if (gameEntity.gameObject.layer == LayerMask.NameToLayer("Small")) {
                // Objects on the "Small" layer get OnFragile; unless also attackable they are not
                // recorded, so it is sent on every stay callback in the window.
                // DontRequireReceiver keeps it silent when nothing handles it.
                gameEntity.gameObject.SendMessage("OnFragile", null, SendMessageOptions.DontRequireReceiver);
            }

            // Only attackable entities are recorded and damaged.
            if (InteractionHelper.IsAttackable(gameEntity)) {
                damaged.Add(gameObject);
                this.damageProcessor.SendDamage(gameEntity, weapon.GetDamageBlock(0, false));
            }
        }
    }
}
