/*
 * Makes the character jump a fixed distance toward a chosen point and hit everything around it on
 * the "punch" event. With a mouse, PrepareStart shows a pooled range circle and a target circle
 * that follows the cursor. PrepareStop keeps the target circle's position as the landing point.
 * With a gamepad the point is picked in OnStartRunning from the move stick and a nearby target.
 * OnStartRunning reads three config timers; Update counts them down and FixedUpdate moves the
 * CharacterController only during the air phase. Update ends the action once a "jump"-tagged
 * animation state has been entered and left.
 */
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Libs.Input;
using SydaVio.Entities.Camera;
using SydaVio.Main.Helpers;
using SydaVio.Core;
using SydaVio.Main.Services;

namespace SydaVio.Components.ControlSystem.SpellActions {
    public class RageSpell : SpellAction {
        private GameObject jumpRadiusGameobject, targetRadiusGameobject;

        private CharacterController cController;
        /// <summary>
        /// Overall duration counter, set from config in OnStartRunning; while above zero Update
        /// keeps the action running and movement is allowed.
        /// </summary>
        private float timeout = 0.8f;

        private Vector3 targetPosition;
        private float prepareTimeout;
        /// <summary>
        /// startTime is the delay before takeoff, lenghtJumpTime the remaining air time, speed the
        /// horizontal speed derived from them.
        /// </summary>
        private float lenghtJumpTime, startTime, speed;
        private bool isGamepad;
        private float radius, damageRadius;
        /// <summary>
        /// Set once the animator reaches a "jump"-tagged state, so the end test in Update waits for
        /// the jump animation to begin.
        /// </summary>
        private bool isAnimationStarted;

        public RageSpell(string name, string path, Entities.Player.CharacterEntity characterEntity) : base(name, path, characterEntity) {
            weapon = characterEntity.gameObject.LoadWeaponByName(
                this.mechMakerComponent.GetConfigDetailStringValue("jumpSpellWeapon", this.config.GetString("detail_type", ""), config.GetString("weapon", "")),
                config.GetString("weaponPath", ""));

            this.isGamepad = GameController.instance.inputService.IsGamepad();

            // damageRadius is attack range 0 of the weapon, the same range Punch uses; the target
            // circle is sized from it.
            damageRadius = weapon.GetAttackRange(0);
            this.radius = mechMakerComponent.GetConfigDetailFloatValue("jumpSpellRadius", config.GetString("detail_type", ""), config.GetFloat("jumpRadius", 0f));

            this.isAnimationStarted = false;
            cController = characterEntity.GetComponent<CharacterController>();
        }

        public override void PrepareStart() {
            this.prepareTimeout = config.GetFloat("prepareTimeout", -1f);

            // Markers are fetched only when not already held, so a repeated PrepareStart reuses
            // them.
            if (jumpRadiusGameobject == null) {
                jumpRadiusGameobject = GameController.instance.pooler.Fetch("distance", true);
            }

            // Jump radius 6 gives an orthographic size of 8; the marker is a child of the player,
            // so it moves with the character, and it is turned to project straight down.
            jumpRadiusGameobject.GetComponent<Projector>().orthographicSize = radius + 2.0f;
            jumpRadiusGameobject.transform.parent = GameController.instance.playerEntity.cachedTransform;
            jumpRadiusGameobject.transform.position = characterEntity.cachedTransform.position + Vector3.up * 3.0f;
            jumpRadiusGameobject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            jumpRadiusGameobject.SetActive(true);

            if (targetRadiusGameobject == null) {
                targetRadiusGameobject = GameController.instance.pooler.Fetch("distanceTarget", true);
            }

            targetRadiusGameobject.transform.parent = GameController.instance.playerEntity.cachedTransform.parent;
            // Attack range 1.5 gives size 5. The target circle hangs on the player's parent, so it
            // is not carried with the character, and its FollowToSpellCursor gets the jump radius.
            targetRadiusGameobject.GetComponent<Projector>().orthographicSize = damageRadius * 2.0f + 2.0f;
            targetRadiusGameobject.transform.position = characterEntity.cachedTransform.position + Vector3.up * 2f;
            FollowToSpellCursor follow = targetRadiusGameobject.GetComponent<FollowToSpellCursor>();
            if (follow == null) {
                follow = targetRadiusGameobject.AddComponent<FollowToSpellCursor>();
            }
            follow.Radius = radius;
            targetRadiusGameobject.SetActive(true);

            if (config.GetBool("useSlowMotion", false)) {
                Time.timeScale = 0.2f;
            }
        }

        public override void OnStartRunning() {
            this.AddDuringEffect();
            this.AddSelfEffect();

            this.mover.Stop();
            animator.CrossFadeIfExist(config.GetString("animationName", ""), 0.0f);

            Vector3 direction;

            if (isGamepad) {
                Vector3 move = InputService.adaptiveControll.Move();
                move = move.RotateAroundY(CameraEntity.current.angle);
                move.Normalize();

                Vector3 forward = InputService.adaptiveControll.IsMove() ? move : characterEntity.cachedTransform.forward;
                GameEntity target = characterEntity.gameObject.FindSpellTargetAdvanced(forward, this.radius, this.config.GetFloat("sector", 0.5f));

                // With no target the point is 20 units ahead, but the distance actually jumped is
                // set by radius below.
                targetPosition = target == null ? characterEntity.cachedTransform.position + forward * 20.0f : target.cachedTransform.position;
            }

            // For mouse input targetPosition is the value PrepareStop copied from the target
            // circle.
            direction = targetPosition - characterEntity.cachedTransform.position;
            this.mover.SetRotateTarget(targetPosition, 0);

            // The landing height becomes the world height at its x and z, the point
            // MoveTowardsTarget steers to.
            targetPosition = new Vector3(targetPosition.x, 
                GameController.instance.worldFacade.GetHeight(targetPosition.x, targetPosition.z), 
                targetPosition.z);

            this.startTime = config.GetFloat("action_timeout_start", 0f);
            this.lenghtJumpTime = config.GetFloat("action_timeout_air", 0f);
            this.timeout = config.GetFloat("action_timeout", 0f);

            // Jump length is always radius, whatever the distance to the target: radius 6 with 0.5
            // s of air time gives 12 units/s.
            Vector3 jump = direction.normalized * this.radius;
            this.speed = jump.magnitude / this.lenghtJumpTime;

            // The character sits on "IgnoreAllLayer" for the jump; OnStopRunning puts it back on
            // "Player".
            this.characterEntity.gameObject.layer = LayerMask.NameToLayer("IgnoreAllLayer");
            // Resets time scale and releases any markers still held; if the target circle is still
            // held, its position overwrites targetPosition.
            this.PrepareStop();
            base.OnStartRunning();
            this.mover.isPathfindingEnabled = false;
            // Attaches and then at once detaches the "startFxEffect" list from the character's fx
            // bank.
            GameController.Service<FXService>().AttachEffects(this.characterEntity.gameObject, characterEntity.config.GetString("fxBank", ""), this.config.GetStringArray("startFxEffect"));
            GameController.Service<FXService>().DeattachEffects(this.characterEntity.gameObject, characterEntity.config.GetString("fxBank", ""), this.config.GetStringArray("startFxEffect"));
        }

        public override void OnStopRunning() {
            base.OnStopRunning();
            this.characterEntity.gameObject.layer = LayerMask.NameToLayer("Player");
            this.mover.isPathfindingEnabled = true;

            Time.timeScale = 1f;

            this.RemoveDuringEffect();
        }

        public override bool NeedPrepare() {
            return !isGamepad;
        }

        public override void PrepareStop() {
            Time.timeScale = 1f;

            if (jumpRadiusGameobject != null) {
                GameController.instance.pooler.Release(jumpRadiusGameobject);
                jumpRadiusGameobject = null;
            }

            if (targetRadiusGameobject != null) {
                targetPosition = targetRadiusGameobject.transform.position;
                FollowToSpellCursor follow = targetRadiusGameobject.GetComponent<FollowToSpellCursor>();
                // The follow component is removed before release; PrepareStart adds one again if
                // it is missing.
                GameObject.DestroyImmediate(follow);

                GameController.instance.pooler.Release(targetRadiusGameobject);
                targetRadiusGameobject = null;
            }
        }

        public override int PrepareUpdate() {
            // Scaled time: in slow motion at 0.2, a prepareTimeout of 2 s lasts 10 real seconds.
            // Returns 0 while the select input is held, 1 on release, -1 on timeout.
            this.prepareTimeout -= Time.deltaTime;
            if (this.prepareTimeout <= 0f) {
                return -1;
            }

            return InputService.adaptiveControll.IsSelectSpell() ? 0 : 1;
        }

        public override void OnEvent(object data) {
            if ((string)data == "punch") {
                this.Punch();

                this.mover.Stop();
            }
        }

        public void Punch() {
            // Обработка урона
            GameEntity[] gameEntityAarray = DamageSenderHelper.GetRangedEntities(this.characterEntity, 360.0f, 2f, weapon.GetAttackRange(0));
            // Every entity returned for 360, 2 and the weapon's attack range takes damage block 0.
            for (int i = 0; i < gameEntityAarray.Length; ++i) {
                this.damageProcessor.SendDamage(gameEntityAarray[i], weapon.GetDamageBlock(0, false));
            }

            this.AddSelfEffect();
            GameController.Service<FXService>().AttachEffects(this.characterEntity.gameObject, characterEntity.config.GetString("fxBank", ""), this.config.GetStringArray("punchFxEffect"));
            GameController.Service<FXService>().DeattachEffects(this.characterEntity.gameObject, characterEntity.config.GetString("fxBank", ""), this.config.GetStringArray("punchFxEffect"));
        }

        public override void FixedUpdate() {
            // Example: start 0.2 s, air 0.5 s, timeout 1.0 s; movement runs from 0.2 s to 0.7 s
            // after start and ends when air time or timeout runs out.
            if (this.timeout > 0f && this.startTime <= 0f && this.lenghtJumpTime > 0f) {
                this.MoveTowardsTarget(this.targetPosition);
            }
        }

        public override bool Update() {
            this.startTime -= Time.deltaTime;

            // Air time counts down only after the takeoff delay has passed.
            if (this.startTime <= 0) {
                this.lenghtJumpTime -= Time.deltaTime;
            }

            if (!this.isAnimationStarted) {
                this.isAnimationStarted = this.animator.GetCurrentAnimatorStateInfo(0).IsTag("jump");
            }

            // Until the timeout runs out the action never ends, even if the animation has already
            // finished.
            if (this.timeout > 0f) {
                this.timeout -= Time.deltaTime;
                return false;
            }

            // After that it ends once the animator has entered and then left a "jump"-tagged
            // state; if that never happened it keeps running.
            return this.isAnimationStarted && !this.animator.GetCurrentAnimatorStateInfo(0).IsTag("jump");
        }

        private void MoveTowardsTarget(Vector3 target) {
            Vector3 direction = target - this.characterEntity.cachedTransform.position;

            // Within 0.1 units of the target no move is made; called from FixedUpdate,
            // Time.deltaTime here is the fixed timestep.
            if (direction.magnitude > 0.1f) {
                direction = direction.normalized * this.speed;
                this.cController.Move(direction * Time.deltaTime);
            }
        }
    }
}
