/*
 * Dashes the owner in a straight line for the effect's lifetime. Start moves the owner onto
 * "IgnoreAllLayer", zeroes the animator speed curve, halts the mover and picks a velocity from
 * input or facing. Update drives the CharacterController each frame. Stop sets the layer to
 * "Player" and re-enables the mover and the speed curve.
 */
using SydaVio.Components.Character;
using SydaVio.DamageSystem.Components;
using SydaVio.DamageSystem.Effects;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Libs.Input;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.DamageSystem.SpellEffects
{
    public class TeleportDamageEffect : DamageEffect
    {
        GameEntity source;

        IMover mover;
        Animator animator;
        CharacterController characterController;

        Vector3 dv;

        public TeleportDamageEffect(string name) : base(name)
        {
        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);

            source = effectProcessor.Entity;

            animator = source.GetComponent<Animator>();

            mover = source.GetComponent<IMover>();

            characterController = source.GetComponent<CharacterController>();

            source.gameObject.layer = LayerMask.NameToLayer("IgnoreAllLayer");

            if (source.IsAnimatorParameterExists("animator_speed_curve"))
            {
                animator.SetFloat("animator_speed_curve", 0f);
            }

            (mover as Mover).enabled = false;

            // Halts any current motion once the Mover is disabled.
            mover.Stop();

            //Входной данные, используем дистанцию и тайм аут

            float distance = GetFloat("distance", 15f);

            // Speed spreads "distance" (default 15) over "timeout": 15 over 0.5 gives 30 units per
            // second. A timeout of 0 gives infinite speed.
            float speed = distance / GetFloat("timeout");

            dv = source.cachedTransform.forward;

            // Movement input, rotated by the camera angle, overrides the facing direction; with no
            // input the owner dashes forward.
            Vector3 input = InputService.adaptiveControll.Move();

            if (input != Vector3.zero)
            {
                input = input.RotateAroundY(CameraEntity.current.angle);

                dv = input;
            }

            // Forward has length 1, so dv's length equals the speed; an input vector scales the
            // speed by its own length.
            dv *= speed;
        }

        public override bool Update()
        {
            characterController.Move(dv * Time.deltaTime);

            // A second Move applies gravity as a fixed fall speed, not an accumulating one: a
            // gravity.y of -9.81 lowers the owner 9.81 units per second.
            characterController.Move(Vector3.up * Physics.gravity.y * Time.deltaTime);

            return base.Update();
        }

        public override void Stop()
        {
            base.Stop();

            // The layer becomes "Player" whatever it was before Start.
            source.gameObject.layer = LayerMask.NameToLayer("Player");

            (mover as Mover).enabled = true;

            if (source.IsAnimatorParameterExists("animator_speed_curve"))
            {
                animator.SetFloat("animator_speed_curve", 1f);
            }
        }
    }
}
