/*
 * Start turns on camera motion blur, zeroes each player slot's rotation offset and listens for
 * enemy kills. After a two second delay, Update sways each slot's rotation input on a sine wave.
 * Outgoing damage is multiplied and incoming resistance is raised. Killing a ZibunEntity sets
 * timeout to 1 and reports a quest event. Stop undoes the blur, the offsets and the listener.
 */
using UnityEngine;
using SydaVio.Main.Services;
using SydaVio.Extensions;
using SydaVio.Components.Character;
using SydaVio.Entities.Player;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Enemies;
using SydaVio.QuestSystem;

namespace SydaVio.DamageSystem.Effects
{
	public class Q007_BlurCameraAndImproveDamage : DamageEffect
	{
		float minBlur = 2f, maxBlur = 6f;
		float sinMultiplier = 2f;

		/// <summary>
		/// Set only by its initializer, so the delay counts down once per instance even if Start
		/// runs again.
		/// </summary>
		float startTimeout = 2f;

		public Q007_BlurCameraAndImproveDamage(string name) : base(name)
		{
			workInBackground = true;
		}

		public override void Start(Components.DamageEffectProcessor effectProcessor)
		{
			base.Start(effectProcessor);
			CameraEntity.current.GetComponent<MotionBlur>().enabled = true;
			GlobalEvents.AttachToEvent("ENEMY_KILLED_BY_PLAYER", OnEnemyKilled);
			CharacterEntity[] ents = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetAllSlots();
			for (int i = 0; i < ents.Length; i++)
			{
				if (ents[i] != null)
				{
					ents[i].GetComponent<Mover>().rotateInputOffset = 0f;
				}
			}
		}

		void OnEnemyKilled(string event_name, params object[] param)
		{
			EnemyEntity ent = param[0] as EnemyEntity;
			if(ent.CheckType("ZibunEntity"))
			{
				// Sets timeout to 1, which also feeds the sine sway in Update.
				timeout = 1f;
				GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("Q007_HORNER_KILLED");
			}
		}

		public override void Stop()
		{
			base.Stop();
			CameraEntity.current.GetComponent<MotionBlur>().enabled = false;
			CharacterEntity[] ents = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetAllSlots();
			for (int i = 0; i < ents.Length; i++)
			{
				if (ents[i] != null)
				{
					ents[i].GetComponent<Mover>().rotateInputOffset = 0f;
				}
			}

			GlobalEvents.DetachFromEvent("ENEMY_KILLED_BY_PLAYER", OnEnemyKilled);
		}

		public override bool Update()
		{
			startTimeout -= Time.deltaTime;
			if (startTimeout <= 0)
			{
				CharacterEntity[] ents = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetAllSlots();
				for (int i = 0; i < ents.Length; i++)
				{
					if (ents[i] != null)
					{
						// The offset stays in -1..1; with timeout 1 it is sin(2 - π) ≈ -0.91.
						ents[i].GetComponent<Mover>().rotateInputOffset = Mathf.Sin(timeout * sinMultiplier - Mathf.PI);
					}
				}
			}
			return base.Update();
		}

		public override void PassSend(Damage damage)
		{
			base.PassSend(damage);
			damage.damageValue *= GetFloat("damage_multiplier", 5f);
		}

		public override void PassReceive(Damage damage)
		{
			base.PassReceive(damage);
			damage.resistance += GetFloat("resistance", 50f);
		}
	}
}
