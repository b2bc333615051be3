/*
 * Runs the camp ability directly through UseWithoutAction instead of as a running spell. While
 * quest "120_wait_for_rescue_5" is running, the player must be within 30 units of the
 * "Q120_create_camp_place" place. Away from the base, the current character's BuildingTool tries
 * to build. On the base, the "ui-base-window" opens with the available buildings, unless quest
 * "121_radio_communications_5" is running.
 */
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Helpers;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services;
using SydaVio.Services.Base;
using SydaVio.UI.UISystem.BaseWindow;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.SpellActions
{
    class HeroCampSpell : SpellAction
        {
        public HeroCampSpell(string name, string path, CharacterEntity characterEntity) : base(name, path, characterEntity)
        {

        }

        public override bool CanUseWithoutAction()
        {
            return true;
        }

        public override void UseWithoutAction()
        {
            var secondEnding = GameController.Service<QuestSystem.QuestSystem>().GetQuestByTag("120_wait_for_rescue_5");
            if (secondEnding != null && secondEnding.GetStatus() == eQuestStatus.RUNNING)
            {
                // Farther than 30 units, a localized wrong-place message shows over the character
                // for 3 and nothing is built.
                if (GameController.Service<WorldPlaceManager>().GetDistanceToPlayer("Q120_create_camp_place") > 30)
                {
                    GameController.Service<TextOverCharacterService>().Show(GameController.instance.playerEntity.GetCurrentCharacter(), "_HERO_TUTORIAL_03_WRONG_PLACE".@_(), 3);
                    return;
                }
            }

            if (!GameController.Service<PlayerBaseService>().IsPlayerOnBase())
            {
                GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<BuildingTool>().TryBuild();
            }
            else
            {
                var waterEnding = GameController.Service<QuestSystem.QuestSystem>().GetQuestByTag("121_radio_communications_5");
                // While this quest runs, the base window stays closed and nothing is shown.
                if (waterEnding != null && waterEnding.GetStatus() == eQuestStatus.RUNNING)
                {
                    return;
                }

                GameController.Service<UIWindowServices>().GetWindowByName("ui-base-window").SetActive(true);
                GameController.Service<UIWindowServices>().GetWindowByName("ui-base-window").GetControl<UIBuildingList>().SetupItems(GameController.Service<PlayerBaseManager>().GetAvailableBuildings(false));
            }
        }
    }
}
