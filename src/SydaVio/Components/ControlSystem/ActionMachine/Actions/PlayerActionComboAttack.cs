/*
 * Runs the player's melee combo as a small state machine that Update drives each frame, moving
 * through wait-for-start, attacking, waiting-for-command and exiting. Animation events passed to
 * OnEvent are buffered in eventStack and read by the state handlers during the next Update, which
 * then clears them. Each swing start triggers the weapon, raises animator speed and aims the
 * player at a target chosen from the lock-on, a mouse raycast or a scored nearby search. It may
 * also start a dash coroutine that closes in until within attack range. A "punch" event applies
 * damage for the current punchIndex and advances the combo, and further presses chain swings until
 * maxPunchCount is reached.
 */
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    public class PlayerActionComboAttack : BaseAction
    {
        /// <summary>
        /// Update checks these in the order wait-for-start, attacking, exiting, waiting-command, so
        /// a handler that switches state can have the new state processed in the same frame; for
        /// example a "punch" event seen in wait-for-start moves to attacking and damage is applied
        /// in that same Update.
        /// </summary>
        private enum eState
        {
            STATE_WAIT_FOR_START = 0,
            STATE_ATTACKING = 1,
            STATE_WAITING_COMMAND = 2,
            STATE_EXITING = 3,
        }

        /// <summary>
        /// True if the named animation event arrived since the previous Update, because the list is
        /// cleared at the end of each Update.
        /// </summary>
        public bool IsEvent(string ev)
        {
            return eventStack.Contains(ev);
        }

        private GameEntity entity;
        private Mover mover;
        private Animator animator;
        private MeleeWeaponManager weaponManager;
        private GamepadLockTarget lockTarget;
        /// <summary>
        /// Events collected by OnEvent between Update calls; duplicates are kept and only presence
        /// is tested.
        /// </summary>
        private List<string> eventStack = new List<string>();
        /// <summary>
        /// Index of the next swing, passed to the weapon as the attack index; reset by
        /// OnStartRunning and by a "preparefirst" event, but not when a new swing starts.
        /// </summary>
        private int punchIndex;
        /// <summary>
        /// Counts punches since this action started running and, unlike punchIndex, is never
        /// wrapped.
        /// </summary>
        private int punchCount;
        private eState state;
        /// <summary>
        /// Set by a press during a swing so the next swing starts as soon as waiting-command is
        /// reached; cleared at each swing start.
        /// </summary>
        private bool isPunchQueued;
        private float distance;
        private Coroutine moveDashCoroutine;
        /// <summary>
        /// Read from the player slot's config, default 0.5, each time waiting-command begins.
        /// </summary>
        private float stateWaitingTimeout;
        /// <summary>
        /// Fallbacks used when the current weapon's config lacks animatorSpeed, punchCount or
        /// moveDashSpeed.
        /// </summary>
        private float defaultAnimatorSpeed = 2f;
        private int maxPunchCount = 4;
        private float moveDashSpeed = 40f;

        /// <summary>
        /// Components come from the given entity, but the lock-target component comes from the
        /// global player entity; the weapon config values are read once here and not again when the
        /// action runs.
        /// </summary>
        public PlayerActionComboAttack(GameEntity gameEntity) : base(2, false, "attack")
        {
            entity = gameEntity;
            mover = entity.GetComponent<Mover>();
            animator = entity.GetComponent<Animator>();
            weaponManager = entity.GetComponent<MeleeWeaponManager>();
            lockTarget = GameController.instance.playerEntity.GetComponent<GamepadLockTarget>();
            defaultAnimatorSpeed = weaponManager.GetCurrent().config.GetFloat("animatorSpeed", defaultAnimatorSpeed);
            maxPunchCount = weaponManager.GetCurrent().config.GetInt("punchCount", maxPunchCount);
            moveDashSpeed = weaponManager.GetCurrent().config.GetFloat("moveDashSpeed", moveDashSpeed);
            distance = entity.config.GetFloat("comboMovingDistance", 0f);
        }

        /// <summary>
        /// GetPriority returns this value only while a combo or Move animation is playing.
        /// </summary>
        public override void OnPushed()
        {
            priority = 3;
        }


        /// <summary>
        /// Each run starts a fresh combo at swing zero and begins the first swing immediately.
        /// </summary>
        public override void OnStartRunning()
        {
            punchIndex = 0;
            punchCount = 0;
            mover.SetSpeed(1f);
            StartStateWaitForStart();
        }

        /// <summary>
        /// Stops any dash before stopping the mover, so the coroutine cannot feed input again
        /// afterwards, then restores animator and mover speeds and snaps the animator to Idle.
        /// </summary>
        public override void OnStopRunning()
        {
            base.OnStopRunning();
            StopDashCoroutine();
            mover.Stop();
            weaponManager.GetCurrent().ResetTriger();
            animator.speed = 1f;
            mover.ResetSpeed();
            animator.CrossFadeIfExist("Idle", 0f);
        }

        /// <summary>
        /// With maxPunchCount 4 this is true for punchIndex 3 or more, which stops presses from
        /// being queued past the final swing.
        /// </summary>
        public bool IsLatestPunch()
        {
            return punchIndex >= maxPunchCount - 1;
        }

        public bool IsPunchKeyPressed()
        {
            return GameController.instance.inputService.GetMouseButtonDown(0) || GameController.instance.inputService.LeftButtonWasPressed();
        }

        /// <summary>
        /// Begins a swing: triggers the weapon, speeds up the animator, clears any queued press,
        /// and aims or dashes toward a target; the state then waits for a prepare or punch event.
        /// </summary>
        public void StartStateWaitForStart()
        {
            state = eState.STATE_WAIT_FOR_START;
            weaponManager.GetCurrent().Attack(-1);
            animator.speed = defaultAnimatorSpeed;
            isPunchQueued = false;
            StartAlignToTarget();
        }

        public void ProcessStateWaitForStart()
        {
            if (IsEvent("prepare") || IsEvent("preparefirst") || IsEvent("punch"))
            {
                // "preparefirst" means the animation restarted from its first clip, so the index
                // is realigned to zero.
                if (IsEvent("preparefirst"))
                {
                    punchIndex = 0;
                }

                StartStateAttacking();
            }
        }

        public void StartStateAttacking()
        {
            state = eState.STATE_ATTACKING;
        }

        public void ProcessStateAttacking()
        {
            // A press during the swing is remembered unless this is the final swing, so combos
            // chain without exact timing.
            if (IsPunchKeyPressed() && !IsLatestPunch())
            {
                isPunchQueued = true;
            }

            if (IsEvent("punch"))
            {
                ApplyDamage(punchIndex);
                punchIndex += 1;
                punchCount += 1;

                // With maxPunchCount 4, the fourth punch makes punchIndex 4 and the combo exits;
                // after the first to third it is 1 to 3, and the modulo keeps it within
                // 0..maxPunchCount-1 if it ever passes the limit.
                if (punchIndex == maxPunchCount)
                {
                    StartStateExiting();
                }
                else
                {
                    punchIndex %= maxPunchCount;
                    StartStateWaitingCommand();
                }
            }
        }

        /// <summary>
        /// The animator returns to normal speed while the game waits for the next input between
        /// swings.
        /// </summary>
        public void StartStateWaitingCommand()
        {
            state = eState.STATE_WAITING_COMMAND;
            stateWaitingTimeout = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot().config.GetFloat("stateWaitingTimeout", 0.5f);
            animator.speed = 1f;
        }

        public void ProcessStateWaitingCommand()
        {
            // True while one of the combo clips c_0 to c_3 is still playing on layer 0.
            bool flag = animator.GetCurrentAnimatorStateInfo(0).IsName("c_0") || animator.GetCurrentAnimatorStateInfo(0).IsName("c_1") || animator.GetCurrentAnimatorStateInfo(0).IsName("c_2") || animator.GetCurrentAnimatorStateInfo(0).IsName("c_3");

            // A fresh press, or one queued during the previous swing, starts the next swing.
            if (IsPunchKeyPressed() || isPunchQueued)
            {
                animator.speed = defaultAnimatorSpeed;
                StartStateWaitForStart();
            }
            else
            {
                // Movement cancels the combo only once no combo clip is playing, so a swing is not
                // cut off partway through.
                if (entity.GetComponent<PlayerController>().IsMoveKeyPressed() && !flag)
                {
                    Debug.DebugBreak();
                    animator.speed = defaultAnimatorSpeed;
                    animator.PlayIfExist("Idle");
                    StartStateExiting();
                }
            }
        }

        public void StartStateExiting()
        {
            state = eState.STATE_EXITING;
        }

        /// <summary>
        /// A press starts another swing unless punchIndex equals 4; punchIndex is not reset here,
        /// so the next punch continues from the current index.
        /// </summary>
        public void ProcessStateExiting()
        {
            if (IsPunchKeyPressed() && punchIndex != 4)
            {
                StartStateWaitForStart();
            }
        }

        /// <summary>
        /// Outside the combo clips and Move, for example while Idle plays, the action reports -1
        /// instead of its priority.
        /// </summary>
        public override int GetPriority()
        {
            bool flag = animator.GetCurrentAnimatorStateInfo(0).IsName("c_0") || animator.GetCurrentAnimatorStateInfo(0).IsName("c_1") || animator.GetCurrentAnimatorStateInfo(0).IsName("c_2") || animator.GetCurrentAnimatorStateInfo(0).IsName("c_3") || animator.GetCurrentAnimatorStateInfo(0).IsName("Move");

            if (flag)
            {
                return base.GetPriority();
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns true to finish the action: in exiting once no combo clip plays, or in attacking
        /// or waiting-command once the animator has reached Idle.
        /// </summary>
        public override bool Update()
        {
            if (state == eState.STATE_WAIT_FOR_START)
            {
                ProcessStateWaitForStart();
            }

            if (state == eState.STATE_ATTACKING)
            {
                ProcessStateAttacking();
            }

            if (state == eState.STATE_EXITING)
            {
                ProcessStateExiting();
            }

            if (state == eState.STATE_WAITING_COMMAND)
            {
                ProcessStateWaitingCommand();
            }

            // Clearing after the handlers means each event is seen by exactly one Update; events
            // arriving between frames wait until then.
            eventStack.Clear();
            bool flag = animator.GetCurrentAnimatorStateInfo(0).IsName("c_0") || animator.GetCurrentAnimatorStateInfo(0).IsName("c_1") || animator.GetCurrentAnimatorStateInfo(0).IsName("c_2") || animator.GetCurrentAnimatorStateInfo(0).IsName("c_3");
            return state == eState.STATE_EXITING && !flag || (state == eState.STATE_ATTACKING || state == eState.STATE_WAITING_COMMAND) && animator.GetCurrentAnimatorStateInfo(0).IsName("Idle");
        }

        /// <summary>
        /// evdata must be a string or the cast throws; a punch event ends any dash at once, before
        /// the event is queued for the next Update.
        /// </summary>
        public override void OnEvent(object evdata)
        {
            string ev = (string)evdata;

            if (ev == "punch")
            {
                StopDashCoroutine();
            }

            eventStack.Add(ev);
        }

        /// <summary>
        /// Passes the swing index to the weapon with a zero vector and null for the remaining
        /// arguments.
        /// </summary>
        public void ApplyDamage(int punchIndex)
        {
            Weapon weapon = weaponManager.GetCurrent();
            weapon.OnAnimationAttack(punchIndex, default(Vector3), null, false, false);
        }

        public override bool IsContinuous()
        {
            return false;
        }

        /// <summary>
        /// Does nothing when no dash is running; otherwise stops it and halts the mover so leftover
        /// dash input does not keep moving the player.
        /// </summary>
        public void StopDashCoroutine()
        {
            if (moveDashCoroutine != null)
            {
                entity.StopCoroutine(moveDashCoroutine);
                moveDashCoroutine = null;
                mover.Stop();
            }
        }

        /// <summary>
        /// Pushes the entity toward the target at moveDashSpeed each physics step until its
        /// effective distance is within the weapon's first attack distance; if it starts within
        /// that range, nothing moves.
        /// </summary>
        public IEnumerator DashCoroutine(GameEntity target)
        {
            float distance = entity.GetEffectiveDistance(target.gameObject);
            Vector3 originalPosition = entity.transform.position;

            if (distance > weaponManager.GetCurrent().GetAttackDistance(0))
            {
                do
                {
                    distance = entity.GetEffectiveDistance(target.gameObject);
                    Vector3 direction = (target.transform.position - entity.transform.position).normalized;
                    // Zeroing y after normalizing keeps the input horizontal, so a height
                    // difference shortens the vector.
                    direction.y = 0f;
                    mover.SetInput(moveDashSpeed * direction, false);
                    yield return new WaitForFixedUpdate();
                }
                while (distance > weaponManager.GetCurrent().GetAttackDistance(0));

                mover.Stop();
            }
        }

        /// <summary>
        /// Scores targetable entities within targetSearchRadius (default 6) by alignment with
        /// direction plus nearness and returns the best one's GameObject, or null. With radius 6,
        /// one straight ahead at 3 units scores 1 + (1 - 3/6) = 1.5, while one at 90 degrees and 1
        /// unit away scores 0 + 0.83.
        /// </summary>
        private GameObject FindTargetAdvanced(Vector3 direction)
        {
            float targetSearchRadius = entity.config.GetFloat("targetSearchRadius", 6f);
            // ToArray runs the radius query once, so the ordering below iterates a fixed set.
            IEnumerable<GameEntity> entities = RaycastHelper.GetEntitiesInRadius(mover.transform.position, targetSearchRadius).Where((GameEntity x) => InteractionHelper.IsTargetable(x, entity)).ToArray();

            entities = entities.OrderByDescending(delegate (GameEntity x)
            {
                float num3 = Vector3.Dot(direction.normalized, (x.transform.position - mover.transform.position).normalized);
                num3 += 1f - Vector3.Distance(x.transform.position, mover.transform.position) / targetSearchRadius;
                return num3;
            });
            GameEntity gameEntity = entities.FirstOrDefault();

            if (gameEntity)
            {
                return gameEntity.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Vector3.Angle gives 0 to 180, the cross-product sign makes it signed, and the +180
        /// shifts it to 0..360; vec1 forward and vec2 right give 90 + 180 = 270, and vec2 left
        /// gives 90.
        /// </summary>
        private static float GetAngle(Vector3 vec1, Vector3 vec2)
        {
            float angle = Vector3.Angle(vec1, vec2); // 夹角
            float flag = Vector3.Dot(Vector3.up, Vector3.Cross(vec1, vec2)) < 0 ? -1 : 1; //左方还是右方
            return angle * flag + 180f;
        }

        /// <summary>
        /// A gamepad stick tilted past 0.4 on either axis hands aiming to RotateToTarget; otherwise
        /// a target comes from the lock-on (gamepad) or a mouse raycast, falling back to a scored
        /// search along the mouse or stick direction.
        /// </summary>
        public void StartAlignToTarget()
        {
            if (GameController.instance.inputService.IsGamepad() && (Mathf.Abs(GameController.instance.inputService.LeftStickValues().x) > 0.4f || Mathf.Abs(GameController.instance.inputService.LeftStickValues().z) > 0.4f))
            {
                RotateToTarget();
            }
            else
            {
                GameObject hit = lockTarget.GetTarget() != null ? lockTarget.GetTarget().gameObject : null;
                GameObject hit1 = GameController.instance.inputService.IsGamepad() ? hit : RaycastHelper.RaycastTargetEntity(Input.mousePosition);

                if (hit1 != null)
                {
                    // A hit counts only if it has a GameEntity for which CanEntityAttackMe holds
                    // with the player's slot; anything else is discarded so the search below runs.
                    if (hit1.GetGameEntity() == null || !hit1.GetGameEntity().CanEntityAttackMe(GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot()))
                    {
                        hit1 = null;
                    }
                }

                if (hit1 == null && !GameController.instance.inputService.IsGamepad())
                {
                    Vector3 vector = RaycastHelper.RaycastTerrain(Input.mousePosition);
                    Vector3 vector2 = vector - mover.transform.position;
                    vector2.Normalize();
                    hit1 = FindTargetAdvanced(vector2);
                }

                if (hit1 == null && GameController.instance.inputService.IsGamepad())
                {
                    Vector3 lookVector = GameController.instance.inputService.LeftStickValues();
                    lookVector.y = 0f;
                    // A stick nearly at rest (magnitude under 0.2) falls back to the current
                    // facing so the search still has a direction.
                    if (lookVector.magnitude < 0.2f)
                    {
                        lookVector = mover.transform.forward;
                    }
                    hit1 = FindTargetAdvanced(lookVector.normalized);
                }

                if (hit1 != null)
                {
                    Vector3 targetVector2 = hit1.transform.position - mover.transform.position;
                    targetVector2.Normalize();

                    // Normalize returns a zero vector when the target stands at the player's
                    // position, so the current facing replaces it.
                    if (Mathf.Abs(targetVector2.magnitude) < 0.001f)
                    {
                        targetVector2 = entity.transform.forward;
                    }

                    targetVector2.y = 0f;
                    mover.SetRotateTarget(Quaternion.LookRotation(targetVector2), 1);

                    // Beyond four times the first attack distance, such as 8 units for a 2-unit
                    // reach, or when the target is not targetable, the player only turns and does
                    // not dash.
                    if (!(Vector3.Distance(hit1.transform.position, entity.cachedTransform.position) < weaponManager.GetCurrent().GetAttackDistance(0) * 4f && hit1.GetGameEntity().IsTargetable(entity)))
                    {
                        return;
                    }

                    // Any earlier dash is stopped first so only one dash coroutine drives the
                    // mover.
                    StopDashCoroutine();
                    GameEntity gameEntity = hit1.GetGameEntity();

                    if (gameEntity != null)
                    {
                        moveDashCoroutine = entity.StartCoroutine(DashCoroutine(gameEntity));
                    }
                }
                else
                {
                    RotateToTarget();
                }
            }
        }

        /// <summary>
        /// Builds a horizontal look direction from the camera-relative stick or from the player
        /// toward the mouse's terrain point, falling back to the current facing, and turns toward a
        /// point 100 units along it.
        /// </summary>
        private void RotateToTarget()
        {
            Vector3 hitPoint;

            if (GameController.instance.inputService.IsGamepad())
            {
                Vector3 lookVector = GameController.instance.inputService.LeftStickValues();
                // Rotating by the camera angle makes the stick direction follow the camera's
                // heading rather than world axes.
                lookVector = lookVector.RotateAroundY(CameraEntity.current.angle);
                hitPoint = lookVector.magnitude > 0 ? lookVector : entity.cachedTransform.forward;
            }
            else
            {
                Vector3 lookVector = (-entity.transform.position + RaycastHelper.RaycastTerrain(Input.mousePosition)).normalized;
                hitPoint = lookVector.magnitude > 0 ? lookVector : entity.cachedTransform.forward;
            }

            hitPoint.y = 0f;
            Vector3 targetLook = hitPoint * 100f + entity.transform.position;

            if (targetLook.magnitude > 0)
                mover.SetRotateTarget(targetLook, entity.config.GetFloat("attack_rotate_speed", 0f));

            // If the lock-target component finds an entity along that direction, any dash stops,
            // and a new one starts only when that entity is targetable.
            var target = lockTarget.GetTargetEntityInDistance(hitPoint);
            if (target == null) return;
            StopDashCoroutine();
            if (target.IsTargetable(entity))
                moveDashCoroutine = entity.StartCoroutine(DashCoroutine(target));
        }
    }
}
