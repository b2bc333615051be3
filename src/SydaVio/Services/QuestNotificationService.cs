/*
 * Queues quest notification cards and shows them one at a time in the "QuestNotification" window
 * found when the service starts. ShowCard inserts each card by priority and may cut short the card
 * on screen. When no card is current, Update takes the next one, fills the texts and plays a sound
 * for its priority. On every frame after that, Update sets alpha from the card, refreshes its
 * extra info line and lets the card count down until it times out.
 */
using System.Collections.Generic;

using UnityEngine;

using SydaVio.Core;
using SydaVio.WorldGenerator.Containers;
using SydaVio.WorldGenerator;
using UnityEngine.UI;
using SydaVio.Helpers;
using SydaVio.UI.UISystem;
using SydaVio.QuestSystem;
using SydaVio.Libs.Input;


namespace SydaVio.Services
{
    /// <summary>
    /// Сервис оповещение о выполнении задачи
    /// </summary>
    public class QuestNotificationService : BaseService
    {
        CanvasGroup notificationWindow;
        Text header;
        Text description;
        GameObject additional;
        Text additionalText;

        /// <summary>
        /// Pending cards, highest priority first. Cards of equal priority keep their arrival order.
        /// </summary>
        List<QuestNotificationCard> queue = new List<QuestNotificationCard>();

        /// <summary>
        /// The card being displayed, or null when the window is idle.
        /// </summary>
        QuestNotificationCard current = null;

        public QuestNotificationService()
        {

        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();

            GameObject windowGameObject = GameObject.Find("QuestNotification");

            notificationWindow = windowGameObject.GetComponent<CanvasGroup>();
            header = windowGameObject.transform.FindChild("header").GetComponent<Text>();
            description = windowGameObject.transform.FindChild("description").GetComponent<Text>();
            additional = windowGameObject.transform.FindChild("additional").gameObject;
            // The "additional" child is both the object that gets toggled and the holder of the
            // extra info text.
            additionalText = windowGameObject.transform.FindChild("additional").GetComponentInChildren<Text>();

            notificationWindow.alpha = 0;
        }

        public void ShowCard(QuestNotificationCard item)
        {
            // Only the newest low-priority card is kept: if the last queued card is also low, the
            // new card replaces it. A low card already on screen is cut short so the new one
            // appears soon.
            if(item.GetPriority() == QuestNotificationCard.ePriority.LOW)
            {
                if (queue.Count > 0 && queue[queue.Count - 1].GetPriority() == QuestNotificationCard.ePriority.LOW)
                {
                    queue[queue.Count - 1] = item;
                }
                else
                {
                    queue.Add(item);
                }

                if (current != null && current.GetPriority() == QuestNotificationCard.ePriority.LOW)
                {
                    current.DropTimeout();
                }
            }
            else
            {
                // A card goes in before the first queued card of strictly lower priority, or at
                // the end if there is none. For example, adding NORMAL to [URGENT, NORMAL, LOW]
                // inserts at index 2, after the existing NORMAL.
                int insertIndex = queue.Count;
                for (int i = 0; i < queue.Count; i++)
                {
                    if (item.GetPriority() > queue[i].GetPriority())
                    {
                        insertIndex = i;
                        break;
                    }
                }

                queue.Insert(insertIndex, item);

                // Any card that is not low priority ends the current card, whatever the current
                // card's priority, so the head of the queue shows next.
                if (current != null)
                {
                    current.DropTimeout();
                }
            }
        }

        public void ShowCard(string header, string description)
        {
            ShowCard(new QuestNotificationCard(header, description));
        }

        public void ShowCard(string header, string description, QuestNotificationCard.ePriority priority)
        {
            ShowCard(new QuestNotificationCard(header, description, priority));
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();
            if(notificationWindow != null)
            {
                if (current == null)
                {
                    if (queue.Count > 0)
                    {
                        current = queue[0];
                        queue.RemoveAt(0);
                        // Alpha is reset before the texts change so the new card starts invisible
                        // and fades in through GetAlpha.
                        notificationWindow.alpha = 0;

                        header.text = T._(current.GetHeader());
                        description.text = T._(current.GetDescription());

                        var addinfo = current.GetAdditionalInfo();

                        if (string.IsNullOrEmpty(addinfo))
                        {
                            additional.SetActive(false);
                        }
                        else
                        {
                            additional.SetActive(true);
                            additionalText.text = addinfo;
                        }

                        // The sound event name is built from the card's sound key, for example
                        // Play_Notification_NORMAL.
                        AudioHelper.PostEvent("Play_Notification_" + current.GetSoundKey());
                    }
                }

                if (current != null)
                {
                    notificationWindow.alpha = current.GetAlpha();
                    // Extra info is read again every frame because it can change while the card is
                    // shown, such as the tracking hint vanishing once a quest is tracked.
                    var addinfo = current.GetAdditionalInfo();

                    if (string.IsNullOrEmpty(addinfo))
                    {
                        additional.SetActive(false);
                    }
                    else
                    {
                        additional.SetActive(true);
                        additionalText.text = addinfo;
                    }

                    if (current.CheckTimeout())
                    {
                        notificationWindow.alpha = 0;
                        current = null;
                    }
                    else
                    {
                        // OnUpdate runs only on frames where the card has not timed out.
                        current.OnUpdate();
                    }
                }
            }
        }
    }
}
