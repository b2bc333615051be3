/*
 * Drives a dash-attack spell in which the character charges along a fixed direction, damaging what
 * its attached collider touches. With a gamepad the direction is chosen at launch from the move
 * stick, and the nearest target found in a sector ahead is used when there is one. Otherwise a
 * prepare phase first shows a pooled "spell_line" marker aimed by the mouse, and the marker's
 * final heading becomes the charge direction. During the run, Update follows the animator states
 * to start, end and finish the dash. The `direction` field carries the result from selection to
 * the run.
 */
using System;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Effects;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Libs.Input;
using SydaVio.Main.Services;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.SpellActions {
    /// <summary>
    /// Удар рывком
    /// </summary>
    public class RamSpell : SpellAction {
        /// <summary>
        /// Pooled trigger that calls Collision; held only between OnStartRunning and OnStopRunning.
        /// </summary>
        private SpellCollider spellCollider;
        /// <summary>
        /// stop becomes true when a heavier target halts the dash; isAnimationStarted latches once
        /// a "ram"-tagged state has been entered.
        /// </summary>
        private bool isAnimationStarted, stop;
        /// <summary>
        /// Seconds since launch, compared against "ramMoveTime".
        /// </summary>
        private float timeout;

        private float prepareTimeout;
        private GameObject sector;
        private Vector3 direction;
        private Vector3 oldLook;
        private bool isGamepad;
        private float radius;

        /// <summary>
        /// Weapon and radius are looked up through mechMakerComponent by the config's
        /// "detail_type", with the spell's own config values as fallbacks.
        /// </summary>
        public RamSpell(string name, string path, CharacterEntity characterEntity) : base(name, path, characterEntity) {
            weapon = characterEntity.gameObject.LoadWeaponByName(
                mechMakerComponent.GetConfigDetailStringValue("ramSpellWeapon", this.config.GetString("detail_type", ""), config.GetString("weapon", "")), 
                config.GetString("weaponPath", ""));

            // Read once here, so NeedPrepare and the branch in OnStartRunning keep this answer
            // even if the device changes later.
            isGamepad = GameController.instance.inputService.IsGamepad();

            radius = mechMakerComponent.GetConfigDetailFloatValue("ramSpellRadius", this.config.GetString("detail_type", ""), config.GetFloat("radius", 0f));
        }

        public override void OnStartRunning() {
            // The collider is parented 1.8 units in front of the character, so it moves with the
            // charge.
            spellCollider = GameController.instance.pooler.Fetch("SpellCollider", true).GetComponent<SpellCollider>();
            spellCollider.transform.parent = characterEntity.cachedTransform;
            spellCollider.gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 1.8f);
            spellCollider.gameObject.transform.localRotation = Quaternion.identity;
            spellCollider.collision = Collision;
            // The layer is restored to "Player" in OnStopRunning.
            characterEntity.gameObject.layer = LayerMask.NameToLayer("IgnoreEnemyLayer");
            this.AddSelfEffect();
            this.mover.Stop();
            this.mover.MoveToUpdate = true;
            animator.SetTrigger(config.GetString("ramTrigger", ""));

            if (isGamepad) {
                // The stick vector is turned by the camera angle so that "up" on the stick means
                // away from the camera.
                Vector3 move = InputService.adaptiveControll.Move();
                move = move.RotateAroundY(CameraEntity.current.angle);
                move.Normalize();

                Vector3 forward = InputService.adaptiveControll.IsMove() ? move : characterEntity.cachedTransform.forward;
                GameEntity target = characterEntity.gameObject.FindSpellTargetAdvanced(forward, this.radius, this.config.GetFloat("sector", 0.5f));

                // With no target, it aims at a point 20 units along forward, which only fixes the
                // heading.
                Vector3 position = target == null ? characterEntity.cachedTransform.position + forward * 20.0f : target.cachedTransform.position;

                direction = position - characterEntity.cachedTransform.position;
                // Flattening keeps the charge horizontal even when the target sits higher or
                // lower.
                direction.y = 0f;
                direction.Normalize();
            }
            else {
                // Reverses the +90° turn that SelectUpdate applied before the marker was aimed,
                // recovering the mouse heading from the marker's forward.
                direction = Quaternion.Euler(0f, -90f, 0f) * direction;
            }

            Quaternion quatern = Quaternion.LookRotation(direction);
            characterEntity.cachedTransform.rotation = quatern;

            isAnimationStarted = false;
            stop = false;
            timeout = 0.0f;
            base.OnStartRunning();
            this.AddSelfEffect();
            this.AddDuringEffect();

            GameController.Service<FXService>().AttachEffects(this.characterEntity.gameObject, characterEntity.config.GetString("fxBank", ""), new string[]
            {
                mechMakerComponent.GetConfigDetailStringValue("ramEffectPrefab", "Leg", "StomeMechRamTrailBase")
            });
        }

        private void Collision(GameObject gameObject) {
            GameEntity gameEntity = gameObject.GetGameEntity();
            // Ignores the caster, objects without an entity, and all other characters.
            if (gameEntity == characterEntity || gameEntity == null || gameEntity is CharacterEntity) {
                return;
            }

            // Small-layer objects get OnFragile whether or not they can be attacked.
            if (gameEntity.gameObject.layer == LayerMask.NameToLayer("Small")) {
                gameEntity.gameObject.SendMessage("OnFragile", null, SendMessageOptions.DontRequireReceiver);
            }

            if (InteractionHelper.IsAttackable(gameEntity, characterEntity)) {
                damageProcessor.SendDamage(gameEntity, weapon.GetDamageBlock(0, false));
                // A target of higher damage class ends the dash: caster class 1 hitting class 2
                // sets stop, while equal classes let it pass through.
                if (gameEntity.config.GetInt("damageClass", 0) > characterEntity.config.GetInt("damageClass", 0)) {
                    stop = true;
                    mover.Stop();
                    animator.SetTrigger("SpellLoopStop");
                }
            }
        }

        public override void OnStopRunning() {
            if (IsStarted()) {
                // The callback is cleared before the pool takes the collider back, so a reused
                // collider cannot report into this spell.
                spellCollider.collision = null;
                GameController.instance.pooler.Release(spellCollider.gameObject);
            }
            mover.Stop();
            stop = false;
            mover.ResetSpeed();
            mover.MoveToUpdate = false;
            characterEntity.gameObject.layer = LayerMask.NameToLayer("Player");
            this.RemoveDuringEffect();
            GameController.Service<FXService>().DeattachEffects(this.characterEntity.gameObject, characterEntity.config.GetString("fxBank", ""), new string[]
            {
                mechMakerComponent.GetConfigDetailStringValue("ramEffectPrefab", "Leg", "StomeMechRamTrailBase")
            });
            base.OnStopRunning();
        }

        public override bool Update() {
            timeout += Time.deltaTime;
            // Once the move time passes, the loop is told to stop, and timeout drops to
            // float.MinValue so adding frame times never crosses the limit again and the trigger
            // fires only once.
            if (timeout > config.GetFloat("ramMoveTime", 0f)) {
                animator.SetTrigger("SpellLoopStop");

                timeout = float.MinValue;
            }
            // The speed and input are pushed every frame while the loop state plays.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(config.GetString("ramLoopAnimation", ""))) {
                mover.SetSpeed(config.GetFloat("ramSpeed", 0f));
                mover.SetInput(direction, true);
            }
            // The MoveToUpdate check makes this stop happen once per run.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(config.GetString("ramEndAnimation", "")) && this.mover.MoveToUpdate) {
                mover.Stop();
                mover.ResetSpeed();
                this.mover.MoveToUpdate = false;
            }

            // A zero vector would give LookRotation no heading, so rotation is only set for a real
            // direction.
            if (direction.sqrMagnitude > 0f) {
                Quaternion quatern = Quaternion.LookRotation(direction);
                characterEntity.cachedTransform.rotation = quatern;
            }

            if (!isAnimationStarted) {
                isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("ram");
            }
            // Reports stop until the ram animation has started and while it is still playing, then
            // reports true once the animator leaves it.
            if (!isAnimationStarted || animator.GetCurrentAnimatorStateInfo(0).IsTag("ram")) {
                return stop;
            }

            return true;
        }

        #region Приготовление к заклинанию

        public override bool NeedPrepare() {
            return !isGamepad;
        }

        public override void PrepareStart() {
            if (config.GetBool("useSlowMotion", false)) {
                // Slow motion scales game time only; the prepare countdown uses unscaled time.
                Time.timeScale = 0.2f;
            }

            // The default of -1 makes the first PrepareUpdate return -1 unless a timeout is
            // configured.
            this.prepareTimeout = config.GetFloat("prepareTimeout", -1f);
            this.SelectSpell();
        }

        public override void PrepareStop() {
            Time.timeScale = 1f;
            DeSelectSpell();
        }

        public override int PrepareUpdate() {
            // Real seconds: a timeout of 2 lasts 2 seconds even at time scale 0.2.
            this.prepareTimeout -= Time.unscaledDeltaTime;
            if (this.prepareTimeout <= 0f) {
                return -1;
            }

            // 1 once the select input is released, 0 while it is still held.
            return this.SelectUpdate() ? 1 : 0;
        }

        #endregion

        #region "Заготовка" направления атаки

        public bool SelectUpdate() {
            if (sector == null) {
                // Without a marker there is nothing to aim; only the release of the input is
                // reported.
                return !InputService.adaptiveControll.IsSelectSpell();
            }

            sector.transform.position = this.characterEntity.cachedTransform.position;

            if (GameController.instance.inputService.IsGamepad()) {
                Vector3 look = GameController.instance.inputService.GetLookValue();
                // Stick values under 0.3 in squared length are ignored, and oldLook keeps the last
                // strong push so the marker holds its heading after the stick is released.
                if (look.sqrMagnitude > 0.3f) {
                    this.oldLook = look;
                }

                if (this.oldLook.sqrMagnitude > 0.3f) {
                    // The factor 100 makes Slerp reach the target in one frame whenever a frame
                    // lasts 0.01 s or more.
                    sector.transform.rotation = Quaternion.Slerp(sector.transform.rotation, 
                        Quaternion.LookRotation(this.oldLook.RotateAroundY(CameraEntity.current.angle)), Time.deltaTime * 100f);
                }
            }
            else {
                direction = RaycastHelper.RaycastTerrain(Input.mousePosition) -
                    this.characterEntity.cachedTransform.position;
                direction.y = 0f;
                direction.Normalize();

                // The 90° turn lines the marker up with its sideways-offset projector;
                // OnStartRunning reverses it.
                direction = Quaternion.Euler(0f, 90f, 0f) * direction;
                sector.transform.rotation = Quaternion.Slerp(sector.transform.rotation, 
                    Quaternion.LookRotation(direction), Time.deltaTime * 100f);
            }

            return !InputService.adaptiveControll.IsSelectSpell();
        }

        public void SelectSpell() {
            this.sector = GameController.instance.pooler.Fetch("spell_line", true);
            // Placed under the player's parent rather than the player, so it does not turn with
            // the character; SelectUpdate moves it onto the character each frame.
            this.sector.transform.parent = GameController.instance.playerEntity.transform.parent;
            this.sector.transform.localPosition = Vector3.zero;
            this.sector.transform.localRotation = Quaternion.identity;
            this.sector.SetActive(true);

            UnityEngine.Projector projector = sector.GetComponentInChildren<UnityEngine.Projector>();
            projector.aspectRatio = -3.75f;
            projector.transform.localPosition = new Vector3(-7.5f, 0f, 0f);
        }

        public void DeSelectSpell() {
            if (this.sector != null) {
                // The heading is read before the marker goes back to the pool, which is what
                // OnStartRunning later launches along.
                this.direction = sector.transform.forward;
                GameObject.Destroy(this.sector.GetComponent<MeshDeformer>());
                GameController.instance.pooler.Release(this.sector);
                this.sector = null;
            }
        }

        #endregion
    }
}
