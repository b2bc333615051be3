/*
 * Feeds move input to the mover each frame, rotated by the camera angle so directions are
 * camera-relative. This priority-0 action ends itself once the hero is inactive or no move input
 * is held.
 */
using SydaVio.Entities.Camera;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Libs.Input;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    // The hero walks where the move keys (or the left stick) point, seen from the camera, until they are let go.
    public class PlayerActionMove : BaseAction
    {
        private readonly CharacterEntity character;
        private readonly IMover mover;

        public PlayerActionMove(GameObject obj) : base(0, false, "move")
        {
            character = obj.GetComponent<CharacterEntity>();
            mover = obj.GetComponent<IMover>();
        }

        public override void OnStopRunning()
        {
            base.OnStopRunning();
            // Only a started move stops the mover; one dropped before it ran leaves the mover
            // alone.
            if (IsStarted())
            {
                mover.Stop();
            }
        }

        public override bool Update()
        {
            if (!character.isActive || !InputService.adaptiveControll.IsMove())
            {
                return true;
            }
            Vector3 input = InputService.adaptiveControll.Move().RotateAroundY(CameraEntity.current.angle);
            // Inputs of magnitude 0.2 or less count as none, so small stick offsets don't move the
            // hero.
            mover.SetInput(input.magnitude > 0.2f ? input : Vector3.zero, true);
            return false;
        }
    }
}
