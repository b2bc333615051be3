/*
 * Keeps the hero swimming in a water collider as a priority-3 continuous action that fades into
 * "Swim". It passes camera-relative move input to the mover every frame, and in FixedUpdate it
 * keeps the hero from sinking below the surface. It never ends by itself.
 */
using SydaVio.Entities.Camera;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Libs.Input;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    // The hero swims in a water volume: moved by the move keys, held up at half its height under the surface.
    // It lasts until the controller flushes it on leaving the water.
    public class PlayerActionSwimming : BaseAction
    {
        private readonly CharacterEntity character;
        private readonly IMover mover;
        private readonly Animator animator;
        private readonly Collider water;

        public PlayerActionSwimming(GameObject obj, Collider water) : base(3, true, "swimming")
        {
            character = obj.GetComponent<CharacterEntity>();
            mover = obj.GetComponent<IMover>();
            animator = obj.GetComponent<Animator>();
            this.water = water;
        }

        public override void OnStartRunning()
        {
            base.OnStartRunning();
            mover.Stop();
            animator.CrossFadeIfExist("Swim", 0.1f);
        }

        public override void OnStopRunning()
        {
            base.OnStopRunning();
            if (IsStarted())
            {
                // Only a started swim is undone, stopping the mover and fading back to "Idle".
                mover.Stop();
                animator.CrossFadeIfExist("Idle", 0.1f);
            }
        }

        public override bool Update()
        {
            Vector3 input = Vector3.zero;
            // With no input, or an inactive hero, a zero input is still sent each frame.
            if (character.isActive && InputService.adaptiveControll.IsMove())
            {
                input = InputService.adaptiveControll.Move().RotateAroundY(CameraEntity.current.angle);
            }
            mover.SetInput(input.magnitude > 0.2f ? input : Vector3.zero, true);
            return false;
        }

        public override void FixedUpdate()
        {
            Vector3 position = character.cachedTransform.position;
            // The collider's transform height serves as the surface. For example, surface y 10 and
            // hero height 2 give a lowest y of 9, so a hero at 8.5 is lifted to 9. This is only a
            // floor: a hero above it is left alone.
            float lowest = water.transform.position.y - character.height / 2f;
            if (position.y < lowest)
            {
                character.cachedTransform.position = new Vector3(position.x, lowest, position.z);
            }
        }
    }
}
