/*
 * Keeps map arrows pointing at story characters who currently have an available quest pack. On
 * start it gets the character GUIDs from QuestStoryManager, along with the pack ids for each one,
 * and storyLines[i] belongs to storyCharacters[i]. Every 1.5 seconds, Update checks each character
 * again. SetState adds or removes an arrow only when availability changed, so enabledFlags matches
 * what was last sent to ArrowService. OnGuidVisible adds a story character to the hero window map.
 */
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;
using SydaVio.UI.UISystem.HeroWindow;

namespace SydaVio.QuestSystem
{
	public class QuestAttentionService : BaseService
	{
		private const string sprite = "data/textures/icons/poi/unknown_character.png";
		private string[] storyCharacters = new string[0];
		private System.Collections.Generic.List<string[]> storyLines = new System.Collections.Generic.List<string[]>();
		private bool[] enabledFlags = new bool[0];

		private float updateTimeout = 0f;
		private float updateTimeoutMax = 1.5f;
		public QuestAttentionService()
		{
		}

		public override void OnServiceStart()
		{
			base.OnServiceStart();
			// The loops below index storyLines in step with the returned array, so the list needs
			// at least as many entries as there are characters.
			storyCharacters = GameController.Service<QuestStoryManager>().GetNPCGuids(ref storyLines);

			enabledFlags = new bool[storyCharacters.Length];
			for (int i = 0; i < storyCharacters.Length; i++)
			{
				enabledFlags[i] = false;
			}

			UpdateStates();
		}

		private void UpdateStates()
		{
			for (int i = 0; i < storyCharacters.Length; i++)
			{
				// A character is available if any one of its packs is available in the current
				// world: pack A unavailable and pack B available gives true.
				bool available = false;
				for (int line = 0; line < storyLines[i].Length; line++)
				{
					string packId = storyLines[i][line];
					available |= GameController.Service<QuestStoryManager>().IsStoryAvailableForEntity(packId, storyCharacters[i], GameController.instance.worldLoadInfo.uuid);
				}
				SetState(i, available);
			}
		}

		private void SetState(int idx, bool flag)
		{
			// Returning early on an unchanged state stops an arrow being added twice, or removed
			// when it was never added.
			if (enabledFlags[idx] == flag)return;

			if (flag)
			{
				GameController.Service<ArrowService>().AddGuid(storyCharacters[idx], 10.0f, sprite, false, 200f);
			}
			else
			{
				GameController.Service<ArrowService>().Remove(storyCharacters[idx], sprite);
			}
			enabledFlags[idx] = flag;
		}

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();
			updateTimeout -= Time.deltaTime;
			// updateTimeout starts at 0, so the first Update checks at once; after that it checks
			// at most once every 1.5 seconds.
			if (updateTimeout < 0)
			{
				UpdateStates();
				updateTimeout = updateTimeoutMax;
			}
        }

        public void OnGuidVisible(GameEntity entity)
        {
			if (System.Array.IndexOf(storyCharacters, entity.GUID) > -1)
			{
                UIMap map = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>();
				map.AddContentFromConfig(entity.name, entity.transform.position, entity.GUID);
			}
        }
    }
}
