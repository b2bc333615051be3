/*
 * Drives a character through its Animator rather than by moving its transform: it turns one target
 * into a flat steering direction, then into "turn" and "move" animator floats. OnFixedUpdate
 * refreshes the steering input and ends the move once IsComplete holds. OnUpdate eases turnAmount
 * and forwardAmount toward values derived from that input, adds extra yaw from config turn speeds,
 * and writes both floats. With no target it instead blends the facing toward rotateTarget, set by
 * SetRotateTarget. Limits and angles are read from the entity config in Awake.
 */
using System;
using Apex.PathFinding;
using Apex.Services;
using Apex.Units;
using Apex.WorldGeometry;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Main.Interfaces;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Components.Avoiding
{
	public class RootMotionMover : BaseComponent, IMover
	{
		/// <summary>
		/// Awake replaces this 5 with config "mistaceAngle", which defaults to 0. With 0, no angle
		/// is below it, so IsTurnComplete returns false.
		/// </summary>
		protected float mistaceAngle = 5f;

		protected float turnAmount, forwardAmount;

		protected Animator animator;

		protected CharacterController characterController;

		protected Vector3 input;

		protected Quaternion rotateTarget = Quaternion.identity;

		/// <summary>
		/// Only one target is held: each AddTarget replaces it and Stop sets it to null.
		/// </summary>
		protected MoverTarget currentTarget;

		/// <summary>
		/// Accumulator for LookAtTarget: each idle frame adds deltaTime to it, and LookAtTarget
		/// runs only while it is above 0, so float.MinValue keeps it off.
		/// </summary>
		protected float rotateTime;

		protected float maxRotateTime = 0.3f;

		/// <summary>
		/// Forward caps per move type, indexed by moveType in Move; moveType must stay inside this
		/// array.
		/// </summary>
		private float[] limiters;

		private bool isMoving;

		private float stopTime;

		private int moveType;

		public override void Awake()
		{
			base.Awake();
			characterController = GetComponent<CharacterController>();
			animator = GetComponent<Animator>();
			characterController.slopeLimit = Entity.config.GetFloat("slopeLimit", 35f);
			characterController.stepOffset = Entity.config.GetFloat("stepOffset", 0.1f);
			limiters = Entity.config.GetFloatArray("limiter");
			mistaceAngle = Entity.config.GetFloat("mistaceAngle", 0f);
			isMoving = false;
			// Calling OnReset here makes moveType start from config "moveLimiter".
			OnReset();
		}

		public float GetDefaultSpeed()
		{
			return Entity.config.GetFloat("moverSpeed", 1f);
		}

		public void SetUseSimpleMove(bool flag)
		{
		}

		public override void OnReset()
		{
			base.OnReset();
			ResetMoveLimiter();
		}

		public Vector3 GetInput()
		{
			return input;
		}

		public float GetMoveType()
		{
			return moveType;
		}

		public MoverTarget GetTarget()
		{
			return currentTarget;
		}

		public void SetExternalForce(Vector3 force, float timeout = 0f)
		{
		}

		public void SetLevelSpeedModifier(float value)
		{
		}

		public float GetLevelSpeedModifier()
		{
			return 0f;
		}

		public void StopExternalForces()
		{
		}

		public float GetStopTime()
		{
			return stopTime;
		}

		public void SetInput(Vector3 vec, bool autoRotate = true)
		{
		}

		public virtual void AddTarget(GameObject obj, float mdistance = 0.4f)
		{
			currentTarget = new MoverTargetTransform(obj.transform, mdistance);
		}

		public virtual void AddTarget(Transform[] objs, float mdistance = 0.4f)
		{
			currentTarget = new MoverArrayTarget(objs, mdistance);
		}

		public virtual void AddTarget(Vector3 target, float mdistance = 0.4f)
		{
			currentTarget = new MoverTargetVector(target, mdistance);
		}

		public void SetRotateTarget(Quaternion rotation, byte mult = 0)
		{
			// mult shortens the blend. With mult 0, rotateTime starts at 0 and a first idle frame
			// of 0.02 s lerps about 0.067 of the way. With mult 1 it starts at 0.3, so the first
			// lerp factor is already 1 and the facing snaps.
			rotateTime = maxRotateTime * mult;
			rotateTarget = rotation;
		}

		public void SetRotateTarget(Transform target, byte mult = 0)
		{
			Vector3 vector = target.position - base.transform.position;
			// Flattened so the rotation is yaw only.
			vector.y = 0f;
			Quaternion quaternion = Quaternion.LookRotation(vector);
			rotateTime = maxRotateTime * mult;
			rotateTarget = quaternion;
		}

		public void SetRotateTarget(Vector3 target, byte mult = 0)
		{
			Vector3 vector = target - base.transform.position;
			vector.y = 0f;
			Quaternion quaternion = Quaternion.LookRotation(vector);
			rotateTime = maxRotateTime * mult;
			rotateTarget = quaternion;
		}

		public void SetMoveType(float value)
		{
			// Fractions round up: 0.2 and 1.0 both select index 1 of limiters.
			moveType = Mathf.CeilToInt(value);
		}

		public void SetSpeed(float value)
		{
		}

		public float GetSpeed()
		{
			return 1f;
		}

		public void ResetStopTime()
		{
			stopTime = 0f;
		}

		public void ResetMoveType()
		{
			moveType = 0;
		}

		public void ResetMoveLimiter()
		{
			moveType = Entity.config.GetInt("moveLimiter", 0);
		}

		public void ResetSpeed()
		{
		}

		public bool IsHaveTarget()
		{
			return currentTarget != null;
		}

		public virtual bool IsGoodRequest()
		{
			return true;
		}

		public bool IsMoving()
		{
			return isMoving;
		}

		public virtual void Stop()
		{
			input = Vector3.zero;
			currentTarget = null;
			// float.MinValue keeps rotateTime negative however much deltaTime is added, so
			// LookAtTarget stays off until SetRotateTarget resets it.
			rotateTime = float.MinValue;
		}

		public override void OnFixedUpdate()
		{
			if (IsHaveTarget())
			{
				if (IsComplete())
				{
					Stop();
				}
				else
				{
					// Horizontal unit vector toward the target; OnUpdate reads it as the steering
					// input.
					Vector3 vector = currentTarget.GetPosition() - Entity.cachedTransform.position;
					vector.y = 0f;
					vector.Normalize();
					input = vector;
				}
			}
		}

		protected virtual bool IsComplete()
		{
			// Configs flagged "boss" skip the facing check and finish on distance alone.
			return (Entity.config.GetBool("boss", false) || IsTurnComplete()) && IsMoveComplete();
		}

		protected bool IsMoveComplete()
		{
			if (IsHaveTarget())
			{
				// Gap between the two bodies' edges. For example, centres 2 apart with target
				// radius 0.5 and entity radius 0.5 give 1.0. That is not below a 0.4 stop
				// distance, so the move goes on.
				float num = Vector3.Distance(Entity.cachedTransform.position, currentTarget.GetPosition()) - currentTarget.GetRadius() - Entity.radius;
				return num < currentTarget.GetDistance();
			}
			return false;
		}

		protected virtual bool IsTurnComplete()
		{
			// Inputs with squared length up to 0.05, including the zero input left by Stop, never
			// count as turned.
			if (input.sqrMagnitude > 0.05f && IsHaveTarget())
			{
				float num = Vector3.Angle(Entity.cachedTransform.forward, input);
				return num < mistaceAngle;
			}
			return false;
		}

		public override void OnUpdate()
		{
			if (IsHaveTarget())
			{
				// IsMoving and GetStopTime report these fields; stopTime counts seconds since the
				// last frame that had a target.
				isMoving = true;
				stopTime = 0f;
				// Already facing the input: turnAmount relaxes toward 0 at a factor of 10 times
				// deltaTime.
				if (IsTurnComplete())
				{
					turnAmount = Mathf.Lerp(turnAmount, 0f, Time.deltaTime * 10f);
				}
				else if (input.sqrMagnitude > 0.05f)
				{
					// Within stopping distance, the size of the angle is measured to the target
					// itself, while its side still comes from input.
					if (IsMoveComplete())
					{
						float difference = Vector3.Angle(Entity.cachedTransform.forward, (currentTarget.GetPosition() - Entity.cachedTransform.position).normalized) * (0f - Mathf.Sign(Vector3.Cross(Entity.cachedTransform.forward, input).y));
						Rotate(difference);
					}
					else
					{
						// Cross(forward, input).y is positive when input lies to the right. A
						// right-hand target therefore gives a negative difference, which
						// ApplyExtraTurnRotation negates back into a positive, rightward yaw.
						float difference2 = Vector3.Angle(Entity.cachedTransform.forward, input) * (0f - Mathf.Sign(Vector3.Cross(Entity.cachedTransform.forward, input).y));
						Rotate(difference2);
					}
				}
				ApplyExtraTurnRotation();
				// Inside stopping distance, the forward drive eases toward 0 instead of toward the
				// limiter.
				if (IsMoveComplete())
				{
					forwardAmount = Mathf.Lerp(forwardAmount, 0f, Time.deltaTime * 10f);
				}
				else
				{
					Move();
				}
			}
			else
			{
				rotateTime += Time.deltaTime;
				// Idle facing runs only once SetRotateTarget has set rotateTime to 0 or more.
				if (rotateTime > 0f)
				{
					LookAtTarget();
				}
				forwardAmount = Mathf.Lerp(forwardAmount, 0f, Time.deltaTime * 10f);
				turnAmount = Mathf.Lerp(turnAmount, 0f, Time.deltaTime * 10f);
				isMoving = false;
				stopTime += Time.deltaTime;
			}
			// Each parameter is written only if the controller defines it; otherwise it is
			// skipped.
			if (Entity.IsAnimatorParameterExists("move"))
			{
				animator.SetFloat("move", forwardAmount, 0.1f, Time.deltaTime);
			}
			if (Entity.IsAnimatorParameterExists("turn"))
			{
				animator.SetFloat("turn", turnAmount, 0.1f, Time.deltaTime);
			}
		}

		private void Move()
		{
			// Eases toward limiters[moveType] and clamps to [0, limit], so forwardAmount cannot
			// pass the current move type's cap, even mid-blend.
			forwardAmount = Mathf.Clamp(Mathf.Lerp(forwardAmount, limiters[moveType], Time.deltaTime * 10f), 0f, limiters[moveType]);
		}

		private void Rotate(float difference)
		{
			// A difference of 90 degrees or more maps to a full turn. A 45 degree difference
			// targets 0.5, and turnAmount closes 15 times deltaTime of the gap toward it.
			float num = Mathf.Lerp(turnAmount, Mathf.Clamp(difference / 90f, -1f, 1f), Time.deltaTime * 15f);
			// Together, both branches keep turnAmount within [-1, 1].
			turnAmount = ((!(Mathf.Sign(num) < 0f)) ? Mathf.Clamp(num, 0f, 1f) : Mathf.Clamp(num, -1f, 0f));
		}

		private void ApplyExtraTurnRotation()
		{
			// Turn speed blends from "StationaryTurnSpeed" at forwardAmount 0 to "MovingTurnSpeed"
			// at 1. Mathf.Lerp clamps the factor, so limiters above 1 do not extrapolate. The
			// result is applied in degrees per second, scaled by -turnAmount.
			float num = Mathf.Lerp(Entity.config.GetFloat("StationaryTurnSpeed", 0f), Entity.config.GetFloat("MovingTurnSpeed", 0f), forwardAmount);
			transform.Rotate(0f, (0f - turnAmount) * num * Time.deltaTime, 0f);
		}

		public void LookAtTarget()
		{
			Quaternion rotation = Entity.cachedTransform.rotation;
			Quaternion b = rotateTarget;
			// The lerp factor grows with idle time and is clamped to 1, which it reaches once
			// rotateTime reaches maxRotateTime.
			Quaternion quaternion = Quaternion.Lerp(rotation, b, Mathf.Clamp01(rotateTime / maxRotateTime));
			// Within 3 degrees of yaw the blend counts as done. rotateTime is parked at
			// float.MinValue so later idle frames leave the rotation alone.
			if (Mathf.Abs(Mathf.DeltaAngle(quaternion.eulerAngles.y, rotateTarget.eulerAngles.y)) < 3f)
			{
				rotateTime = float.MinValue;
			}
			Entity.cachedTransform.rotation = quaternion;
		}

		private void OnDrawGizmos()
		{
			if (currentTarget != null)
			{
				Color color = Gizmos.color;
				Gizmos.color = Color.red;
				// Editor marker: the target sphere is dropped to the world height at its XZ
				// position.
				Vector3 center = new Vector3(currentTarget.GetPosition().x, GameController.instance.worldFacade.GetHeight(currentTarget.GetPosition()), currentTarget.GetPosition().z);
				Gizmos.DrawSphere(center, 0.2f);
				Gizmos.DrawSphere(Entity.cachedTransform.position, 0.2f);
				Gizmos.color = Color.blue;
				Gizmos.DrawLine(Entity.cachedTransform.position, new Vector3(currentTarget.GetPosition().x, GameController.instance.worldFacade.GetHeight(currentTarget.GetPosition()), currentTarget.GetPosition().z));
				Gizmos.color = color;
			}
		}
	}
}
