/*
 * A quest notification card tied to one quest id. While the card is on screen, the player can
 * press the track-quest input to start tracking that quest. Until tracking begins, the card shows
 * a hint naming the track button. The notification service calls OnUpdate each frame and reads
 * GetAdditionalInfo while the card is displayed.
 */
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Libs.Input;
using SydaVio.QuestSystem;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Services
{
    /// <summary>
    /// Карточка оповещения о задании.
    /// </summary>
    public class CustomQuestNotificationCard : QuestNotificationCard
    {
        private string questId;

        public CustomQuestNotificationCard(string questId, string header, string description, ePriority priority) : base(header, description, priority)
        {
            this.questId = questId;
        }

        /// <summary>
        /// Всякие обновления карточки(т.е. слушать запросы на трекинг и т.д.)
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            if (InputService.adaptiveControll.IsTrackQuest())
            {
                // Checking IsTracking first means presses on later frames neither track the quest
                // again nor reset the timeout again.
                if (!GameController.Service<QuestSystem.QuestSystem>().IsTracking(questId))
                {
                    GameController.Service<QuestSystem.QuestSystem>().TrackQuest(questId);
                    // Cutting the remaining time to half a second makes the card fade out soon
                    // after tracking starts. GetAlpha returns the timeout itself below one second,
                    // so the fade begins at 0.5 alpha.
                    this.timeout = 0.5f;
                }
            }
        }

        /// <summary>
        /// Возвращает строку с дополнительной информацией.
        /// </summary>
        /// <returns></returns>
        public override string GetAdditionalInfo()
        {
            if (!GameController.Service<QuestSystem.QuestSystem>().IsTracking(questId))
            {
                return StringHelper.Template(T._("_NARRATIVE_QUEST_TRACKING_HELP"), new System.Collections.Generic.Dictionary<string, string>() { { "button",InputService.adaptiveControll.GetTrackKeyName() } });
            }
            else
            {
                return null;
            }
        }
    }
}
