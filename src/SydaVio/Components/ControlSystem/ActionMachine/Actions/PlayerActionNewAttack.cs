/*
 * Runs a melee attack that chains swings on each click and is driven by animation events. Update
 * handles a click, or the first frame, by triggering the weapon and choosing a target point from
 * the lock-on, a mouse raycast or a sphere cast ahead. OnEvent reacts to prepare events by
 * starting a coroutine that turns toward that point and steps to attack range. Punch events stop
 * that movement and apply damage at the point. The action ends once an event has marked the
 * animation as started and the animator is back in Idle.
 */
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;
using System.Collections;
using UnityEngine;
namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    public class PlayerActionNewAttack : BaseAction
    {
        public PlayerActionNewAttack(GameEntity gameEntity) : base(2, false, "attack")
        {
            _entity = gameEntity;
            _mover = _entity.GetComponent<Mover>();
            _animator = _entity.GetComponent<Animator>();
            _weaponManager = _entity.GetComponent<MeleeWeaponManager>();
            _gamepadLockTarget = GameController.instance.playerEntity.GetComponent<GamepadLockTarget>();
        }

        public override void OnPushed()
        {
            priority = 3;
        }

        /// <summary>
        /// Setting _isFirstFrame makes the first Update issue an attack without any input.
        /// </summary>
        public override void OnStartRunning()
        {
            _punchIndex = 0;
            _isContinue = false;
            _isAnimationStarted = false;
            _isFirstFrame = true;
        }

        public override void OnStopRunning()
        {
            base.OnStopRunning();
            _mover.Stop();
            _weaponManager.GetCurrent().ResetTriger();
        }

        private readonly GameEntity _entity;
        private readonly Mover _mover;
        private readonly Animator _animator;
        private readonly MeleeWeaponManager _weaponManager;
        private readonly GamepadLockTarget _gamepadLockTarget;
        private Transform _target;
        private Vector3 _targetPoint;
        private int _punchIndex;
        /// <summary>
        /// Set by a click in Update and consumed by the next prepare event, which only then starts
        /// the approach coroutine.
        /// </summary>
        private bool _isContinue;
        /// <summary>
        /// Keeps Update from finishing on Idle before the attack animation has begun.
        /// </summary>
        private bool _isAnimationStarted;
        private bool _isFirstFrame;
        /// <summary>
        /// Seconds the approach may last; also compared against the distance gap in
        /// RotateAndMoveCoroutine.
        /// </summary>
        private const float MoveMaxTimeout = 0.2f;
        private const float MoveMaxSpeed = 2f;
        private IEnumerator _currentCoroutine;

        /// <summary>
        /// Copies the target fields first so a later click does not redirect a running approach.
        /// With a target it steps in or out at speed 2 until the effective distance is within 0.2
        /// of the attack distance or 0.2 s pass; with attack distance 2 and effective distance 3.5
        /// the gap is 1.5, over 0.5, so it steps in. Without a target it walks toward the point,
        /// and for non-melee weapons it only rotates.
        /// </summary>
        private IEnumerator RotateAndMoveCoroutine()
        {
            Vector3 targetPoint = _targetPoint;
            Transform target = _target;
            Vector3 dv = (targetPoint - _mover.transform.position).normalized;
            _mover.SetRotateTarget(Quaternion.LookRotation(dv), 0);
            float timeout = MoveMaxTimeout;

            if (_weaponManager.GetCurrent() is MeleeWeapon)
            {
                if (target != null)
                {
                    float distance = _entity.GetEffectiveDistance(target.gameObject);

                    if (Mathf.Abs(distance - _weaponManager.GetCurrent().GetAttackDistance(0)) > 0.5f)
                    {
                        do
                        {
                            distance = _entity.GetEffectiveDistance(target.gameObject);
                            if (distance < _weaponManager.GetCurrent().GetAttackDistance(0))
                                _mover.SetInput(-2f * (targetPoint - _entity.transform.position).normalized, false);
                            else
                                _mover.SetInput(2f * (targetPoint - _entity.transform.position).normalized, false);
                            timeout -= Time.deltaTime;
                            yield return new WaitForFixedUpdate();
                        }
                        while (Mathf.Abs(distance - _weaponManager.GetCurrent().GetAttackDistance(0)) > MoveMaxTimeout && timeout > 0f);
                    }

                    _mover.Stop();
                }
                else
                {
                    while ((_mover.transform.position - targetPoint).magnitude > _weaponManager.GetCurrent().GetAttackDistance(0) && timeout > 0f)
                    {
                        _mover.SetInput(2f * (targetPoint - _mover.transform.position).normalized, false);
                        timeout -= Time.deltaTime;
                        yield return new WaitForFixedUpdate();
                    }

                    _mover.Stop();
                }
            }

            yield return null;
        }

        public override bool Update()
        {
            // A click, or the first frame after starting, re-triggers the weapon and picks a new
            // target.
            if (_isFirstFrame || Input.GetMouseButtonDown(0) || GameController.instance.inputService.LeftButtonWasPressed())
            {
                _isContinue = true;
                _weaponManager.GetCurrent().Attack(-1);
                GameObject hit = null;

                if (_gamepadLockTarget.enabled)
                {
                    var target = _gamepadLockTarget.GetTarget();
                    if (target != null) hit = target.gameObject;
                }
                else
                {
                    hit = RaycastHelper.RaycastTargetEntity(Input.mousePosition);
                }

                if (hit.IsAttackable(_entity))
                {
                    _targetPoint = hit.transform.position;
                    _target = hit.transform;
                }

                // An attackable hit supplies both the point and the transform that the approach
                // measures distance against.
                if (hit.IsAttackable(_entity))
                {
                    _targetPoint = hit.transform.position;
                    _target = hit.transform;
                }
                else
                {
                    // Under lock-on, aim 100 units along the stick, or along the current facing if
                    // the stick is at rest; otherwise aim at the mouse's terrain point.
                    var lookVector = GameController.instance.inputService.LeftStickValues().magnitude > 0 ? GameController.instance.inputService.LeftStickValues() * 100 : _entity.cachedTransform.forward * 100;
                    _targetPoint = (_gamepadLockTarget.enabled) ? _entity.cachedTransform.position + lookVector : RaycastHelper.RaycastTerrain(Input.mousePosition);

                    _target = null;

                    if (_weaponManager.GetCurrent() is MeleeWeapon)
                    {
                        Vector3 _vecTMP = _targetPoint - _mover.transform.position;
                        // A sphere ray from the entity's edge, reaching twice the attack distance
                        // with a radius of 0.3 times the entity radius, looks for an attackable
                        // entity to replace the point.
                        Ray ray = new Ray(_mover.transform.position + _vecTMP.normalized * _entity.radius, _vecTMP);
                        GameEntity entity = RaycastHelper.GetEntityOnSphereRay(ray, _weaponManager.GetCurrent().GetAttackDistance(0) * 2f, _entity.radius * 0.3f, _entity, -0.5f);

                        if (entity.IsAttackable(_entity))
                        {
                            _targetPoint = entity.transform.position;
                            _target = entity.transform;
                        }
                    }
                }

                _isFirstFrame = false;
            }

            return _isAnimationStarted && _animator.GetCurrentAnimatorStateInfo(0).IsName("Idle");
        }

        /// <summary>
        /// evdata must be a string or the cast throws.
        /// </summary>
        public override void OnEvent(object evdata)
        {
            string ev = (string)evdata;

            // Prepare events start an approach only when a click arrived since the last one, so
            // the animation continuing without a new click does not move the player.
            if (ev == "preparefirst" || ev == "prepare")
            {
                if (ev == "preparefirst") _punchIndex = 0;
                if (_currentCoroutine != null) _entity.StopCoroutine(_currentCoroutine);

                if (_isContinue)
                {
                    _currentCoroutine = RotateAndMoveCoroutine();
                    _entity.StartCoroutine(_currentCoroutine);
                }

                _isContinue = false;
                _isAnimationStarted = true;
            }

            // A punch applies damage with the current index, advances it, and halts any approach
            // so the player stands still on impact.
            if (ev == "punch")
            {
                ApplyDamage(_punchIndex);
                _punchIndex += 1;

                if (_currentCoroutine != null)
                {
                    _entity.StopCoroutine(_currentCoroutine);
                    _mover.Stop();
                    _currentCoroutine = null;
                }

                _isAnimationStarted = true;
            }
        }

        /// <summary>
        /// Passes the point stored by the last click, not a fresh position of the target.
        /// </summary>
        public void ApplyDamage(int punchIndex)
        {
            _weaponManager.GetCurrent().OnAnimationAttack(punchIndex, _targetPoint, null, false, false);
        }

        public override bool IsContinuous()
        {
            return false;
        }
    }
}
