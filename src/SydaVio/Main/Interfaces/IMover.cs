/*
 * Movement controller contract. Motion comes from raw input vectors or from position targets given
 * as an object, a transform array or a point, and rotation targets are set separately. Speed, move
 * type, stop time and a level speed modifier can be tuned and reset. External forces can be
 * applied with a timeout and stopped. IsHaveTarget, IsMoving and GetTarget expose the current
 * state.
 */
using UnityEngine;
using SydaVio.Components.Character;

namespace SydaVio.Main.Interfaces
{
    public interface IMover
    {
        void SetInput(Vector3 vec, bool autoRotate = true);

        /// <summary>
        /// Each AddTarget overload takes an optional distance that defaults to 0.4.
        /// </summary>
        void AddTarget(GameObject obj, float mdistance = 0.4f);

        void AddTarget(Transform[] objs, float mdistance = 0.4f);

        void AddTarget(Vector3 target, float mdistance = 0.4f);

        /// <summary>
        /// Each SetRotateTarget overload takes an optional byte multiplier that defaults to 0.
        /// </summary>
        void SetRotateTarget(Quaternion rotation, byte mult = 0);

        void SetRotateTarget(Transform target, byte mult = 0);

        void SetRotateTarget(Vector3 target, byte mult = 0);

        void ResetStopTime();

        void ResetMoveType();

        void ResetSpeed();

        bool IsHaveTarget();

        bool IsMoving();

        void Stop();

        float GetStopTime();

        void SetMoveType(float value);

        void SetSpeed(float value);

        float GetSpeed();

        float GetMoveType();

        MoverTarget GetTarget();

        void SetExternalForce(UnityEngine.Vector3 force, float timeout = 0);

        void SetLevelSpeedModifier(float value);

        float GetLevelSpeedModifier();

        void StopExternalForces();

        bool IsGoodRequest();

        float GetDefaultSpeed();

        void SetUseSimpleMove(bool flag);
    }
}
