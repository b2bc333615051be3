/*
 * Tracks the player's level and experience. Experience comes from enemy-kill and quest-status
 * events and from IncreaseExpirience. Each grant shows floating text, runs CheckLevelUp while the
 * player is below the service's max level, and refreshes the character panel's progress. LevelUp
 * pays a money reward, notifies listeners and the UI, and fires achievement and tutorial hooks.
 * Level and experience are saved and loaded, and a debug console page can jump levels and print
 * the exp and HP tables.
 */
using SydaVio.Achievements;
using SydaVio.Components;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Main.Components.Character.Interfaces;
using SydaVio.Main.Services;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services;
using SydaVio.Services.Money;
using SydaVio.UI.FloatDamage;
using SydaVio.UI.InGame.Character;
using SydaVio.Zentevel.WorldStream.Grid;
using System.Linq;

namespace SydaVio.Main.Components.Character
{
	using SydaVio.Main.Helpers;
	using UnityEngine;
	/// <summary>
	/// Компонент поддержки развития игрока
	/// </summary>
	public class PlayerLevelManager : BaseComponent, ILevelInterface
	{
		/// <summary>
		/// Experience is a running total compared against absolute thresholds from
		/// EvaluateExpTable; it is not reset on level up.
		/// </summary>
		private int m_Level = 1;
		private float m_Expirience = 0;
		private bool toggleExpTable = false;
		private bool toggleHpTable = false;

		public override void Awake()
		{
			base.Awake();

			GlobalEvents.AttachToEvent("ENEMY_KILLED_BY_PLAYER", this.OnPlayerKillEnemy);
			GlobalEvents.AttachToEvent("QUEST_STATUS_CHANGED", this.OnQuestStatusChanged);

			MegaConsole.AddFunc("Player Level", MegaConsoleGui);
		}

		private int MegaConsoleGui()
		{
			GUILayout.BeginVertical(GUILayout.Width(150));


			GUILayout.Label("Current EXP: " + this.m_Expirience);
			GUILayout.Label("Current LVL: " + this.m_Level);
			GUILayout.Label("Next level exp: "
				+ RpgStaticFormulas.exptable(this.m_Level, GameController.Service<LevelService>().maxLevel));

			if (GUILayout.Button("Level up!"))
			{
				// Setting exp to exactly the current level's threshold makes CheckLevelUp raise at
				// least one level. No max-level check applies here.
				float exp = GameController.Service<LevelService>().EvaluateExpTable(m_Level);
				this.m_Expirience = exp;

				this.CheckLevelUp();
			}
			if (GUILayout.Button("Level down!"))
			{
				// Exp is set to the threshold two levels down and the level drops by one, so the
				// player sits at the start of the lower level. When the table grows with level,
				// CheckLevelUp raises nothing back.
				float exp = GameController.Service<LevelService>().EvaluateExpTable(m_Level - 2);
				this.m_Expirience = exp;
				this.m_Level--;

				this.CheckLevelUp();
			}
			if (GUILayout.Button("Level up! +10"))
			{
				for (int i = 0; i < 10; i++)
				{
					float exp = GameController.Service<LevelService>().EvaluateExpTable(m_Level);
					this.m_Expirience = exp;

					this.CheckLevelUp();
				}
			}
			if (GUILayout.Button("Level down! -10"))
			{
				for (int i = 0; i < 10; i++)
				{
					float exp = GameController.Service<LevelService>().EvaluateExpTable(m_Level - 2);
					this.m_Expirience = exp;
					this.m_Level--;

					this.CheckLevelUp();
				}
			}

			toggleExpTable = GUILayout.Toggle(toggleExpTable, "Show/Hide Exp Values");

			if (toggleExpTable)
			{
				var expTable = new float[10];
				for (int i = 0; i < expTable.Length; i++)
				{
					expTable[i] =
						RpgStaticFormulas.exptable(i + 1,
							GameController.Service<LevelService>().maxLevel);
				}
				// Lists the RpgStaticFormulas thresholds for levels 1 to 10.
				GUILayout.Label(string.Join("\n", expTable.Select(x => x.ToString()).ToArray()));
			};

			toggleHpTable = GUILayout.Toggle(toggleHpTable, "Show/Hide HP Values");

			if (toggleHpTable)
			{
				var expTable = new float[10];
				for (int i = 0; i < expTable.Length; i++)
				{
					expTable[i] =
						RpgStaticFormulas.process_hp(
							GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<HealthComponent>().MaxAmount
							, i + 1,
							GameController.Service<LevelService>().maxLevel);
				}
				// Lists process_hp results for levels 1 to 10, computed from the current
				// character's MaxAmount.
				GUILayout.Label(string.Join("\n", expTable.Select(x => x.ToString()).ToArray()));
			};

			GUILayout.EndVertical();

			return 0;
		}

		private void OnQuestStatusChanged(string event_name, object[] param)
		{
			IQuestInterface quest = param[0] as IQuestInterface;
			// IsRewarded and SetRewarded keep a quest from paying twice if its status event fires
			// again.
			if (quest.GetStatus() == eQuestStatus.COMPLETED && quest.GetExp() > 0 && !quest.IsRewarded())
			{
				this.m_Expirience += quest.GetExp();

				GameController.Service<FloatDamageController>().Show(this.Entity, base.transform.position + this.Entity.height * Vector3.up, Color.blue, "+" + Mathf.RoundToInt(quest.GetExp()).ToString());

				if (this.m_Level < GameController.Service<LevelService>().maxLevel)
				{
					this.CheckLevelUp();
				}

				GameController.Service<UICharacterPanel>().SetupExp(this.GetExpAmount());

				quest.SetRewarded();
			}
		}

		private void OnPlayerKillEnemy(string event_name, object[] param)
		{
			GameEntity target = param[0] as GameEntity;

			// Abs ensures a kill never removes experience; the floating text is skipped when the
			// amount is zero.
			float exp = Mathf.Abs(GameController.Service<LevelService>().EvaluateExp(target));
			this.m_Expirience = this.m_Expirience + exp;

			if (exp > 0)
			{
				GameController.Service<FloatDamageController>().Show(this.Entity, base.transform.position + this.Entity.height * Vector3.up, Color.blue, "+" + Mathf.RoundToInt(exp).ToString());
			}

			if (this.m_Level < GameController.Service<LevelService>().maxLevel)
			{
				this.CheckLevelUp();
			}

			GameController.Service<UICharacterPanel>().SetupExp(this.GetExpAmount());
		}

		public void IncreaseExpirience(int exp)
		{
			this.m_Expirience = this.m_Expirience + exp;

			// Unlike kills, this shows the text even for 0.
			GameController.Service<FloatDamageController>().Show(this.Entity, base.transform.position + this.Entity.height * Vector3.up, Color.blue, "+" + Mathf.RoundToInt(exp));
			if (this.m_Level < GameController.Service<LevelService>().maxLevel)
			{
				this.CheckLevelUp();
			}

			GameController.Service<UICharacterPanel>().SetupExp(this.GetExpAmount());
		}

		public void CheckLevelUp()
		{
			float exp = GameController.Service<LevelService>().EvaluateExpTable(m_Level);
			// Loops so that one large grant can raise several levels, checking the total against
			// each new level's threshold. It has no max-level stop of its own; the grant handlers
			// check that before calling.
			while (this.m_Expirience >= exp)
			{
				this.LevelUp();
				exp = GameController.Service<LevelService>().EvaluateExpTable(m_Level);
			}
		}

		public int GetLevel()
		{
			return this.m_Level;
		}

		public override void OnSave(SpaceStorage storage)
		{
			base.OnSave(storage);
			storage.SetFloat("internal_exp", this.m_Expirience);
			storage.SetInt("internal_level", this.m_Level);
		}

		public override void OnLoad(SpaceStorage storage)
		{
			base.OnLoad(storage);
			this.m_Expirience = storage.GetFloat("internal_exp", 0);
			// The defaults match a fresh player. Loading does not refresh the UI or re-check
			// levels.
			this.m_Level = storage.GetInt("internal_level", 1);
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
		}

		public void LevelUp()
		{
			this.m_Level++;

			// notify
			GlobalEvents.Execute("PLAYER_LEVEL_UPDATE", this.m_Level);

			GameController.Service<UICharacterPanel>().SetupLevel(this.m_Level);

			// give money
			int money = (int)GameController.Service<LevelService>().GetMoneyReward(this.m_Level);
			// The reward is evaluated for the new level and truncated to int.
			GameController.Service<MoneyService>().Increase(money);

			// show notification
			GameController.Service<LevelNotificationService>().Show(this.m_Level, money);
			AudioHelper.PostEvent("Play_LevelUp");

			//проверяем достижения
			GameController.Service<AchievementService>().ProcessEvent("LEVEL_UP");

			// Reaching level 6 pushes the weapon-maker tutorial card.
			if (m_Level == 6)
			{
				GameController.Service<TutorialNarrativeService>().PushCardOnce("tutorial-weaponmaker");
			}
		}

		public float GetExpAmount()
		{
			float cur_exp = GameController.Service<LevelService>().EvaluateExpTable(this.m_Level);
			float prev_exp = GameController.Service<LevelService>().EvaluateExpTable(this.m_Level - 1);
			// Fraction of the way through the current level. With thresholds of 100 for the
			// previous level and 300 for this one, 250 exp gives (250 - 100) / 200 = 0.75.
			return (this.m_Expirience - prev_exp) / (cur_exp - prev_exp);
		}
	}
}
