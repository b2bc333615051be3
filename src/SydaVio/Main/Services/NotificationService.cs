/*
 * Shows unlock and other game notices one at a time in a UI window, taking them from a queue
 * ordered by priority. OnServiceStart caches the window's text, icon, color markers and extra-info
 * button, then subscribes handlers for part, subtype and recipe unlock events; those handlers
 * build cards and pass them to ShowCard. ShowCard only queues a card and may call DropTimeout on
 * the card being shown. Update runs every frame: it puts the head card on screen, plays its sound,
 * and hides the window once the card's timeout check passes. Update shows nothing until
 * OnServiceStart has cached the window.
 */
using UnityEngine;
using System.Collections.Generic;
using SydaVio.Helpers;
using SydaVio.Services;
using SydaVio.Core;
using UnityEngine.UI;

namespace SydaVio.Main.Services
{
    public class NotificationService : BaseService
    {
        /// <summary>
        /// Window group whose alpha is 1 while a card is shown and 0 otherwise; Update also treats
        /// it being set as the sign that OnServiceStart has run.
        /// </summary>
        CanvasGroup notificationWindow;

        Image icon;
        Text header;
        Text description;
        GameObject additional;
        Text additionalText;
        /// <summary>
        /// Children of the icon's color node; EnableColor leaves only the one whose name equals the
        /// card's rare color switched on.
        /// </summary>
        Transform[] colors;
		/// <summary>
		/// Cards waiting to be shown; Update always takes index 0 next.
		/// </summary>
		List<NotificationCard> queue = new List<NotificationCard>();
        /// <summary>
        /// Card on screen, or null when the window is hidden and the next queued card may be taken.
        /// </summary>
        NotificationCard current = null;

        public NotificationService()
            : base()
        {

        }

        /// <summary>
        /// Parts are found by fixed child paths under the object named "Notification", so that
        /// object and those paths must exist when the service starts, or a lookup returns null and
        /// the following GetComponent throws.
        /// </summary>
        public override void OnServiceStart()
        {
            base.OnServiceStart();
            GameObject notificationWindowGO = GameObject.Find("Notification");
            notificationWindow = notificationWindowGO.GetComponent<CanvasGroup>();
            header = notificationWindowGO.transform.FindChild("Header/Text").GetComponent<Text>();
            description = notificationWindowGO.transform.FindChild("Content/layout/Text").GetComponent<Text>();
            icon = notificationWindowGO.transform.FindChild("Content/layout/icon/icon").GetComponent<Image>();
            Transform colorsT = notificationWindowGO.transform.FindChild("Content/layout/icon/color");
            colors = new Transform[colorsT.childCount];
            for (int i = 0; i < colorsT.childCount; i++) {
                colors[i] = colorsT.GetChild(i);
            }
            additional = notificationWindowGO.transform.FindChild("Button").gameObject;
            additionalText = notificationWindowGO.transform.FindChild("Button").GetComponentInChildren<Text>();
            notificationWindow.alpha = 0;

            AttachToEvents();
            // No child is named null, so this switches every color marker off until a card sets
            // one.
            EnableColor(null);
        }

        /// <summary>
        /// Compares each color child's name exactly with the given string, so at most the matching
        /// children are active and, with no match, all are off.
        /// </summary>
        public void EnableColor(string color) {
            for (int i = 0; i < colors.Length; i++) {
                if (colors[i].name == color) {
                    colors[i].gameObject.SetActive(true);
                } else {
                    colors[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// A low-priority card replaces the last queued card when that one is also low, so a burst
        /// of low cards leaves only the newest: queue [NORMAL, LOW a] plus LOW b gives [NORMAL, LOW
        /// b]. Any other card is inserted before the first queued card whose priority has a smaller
        /// integer value, so equal priorities keep arrival order; with values [3, 1, 1], a new 2
        /// goes to index 1.
        /// </summary>
        public void ShowCard(NotificationCard item) {
            if (item.GetPriority() == NotificationCard.ePriority.LOW) {
                if (queue.Count > 0 && queue[queue.Count - 1].GetPriority() == NotificationCard.ePriority.LOW) {
                    queue[queue.Count - 1] = item;
                } else {
                    queue.Add(item);
                }
                // A low card calls DropTimeout only on a showing low card; Update moves on only
                // once the shown card's CheckTimeout returns true.
                if (current != null && current.GetPriority() == NotificationCard.ePriority.LOW) {
                    current.DropTimeout();
                }
            } else {
                int index = queue.Count;
                for (int i = 0; i < queue.Count; i++) {
                    if ((int) item.GetPriority() > (int) queue[i].GetPriority()) {
                        index = i;
                        break;
                    }
                }
                queue.Insert(index, item);
                // A non-low card calls DropTimeout on whatever card is showing, whatever that
                // card's priority.
                if (current != null) {
                    current.DropTimeout();
                }
            }
        }

        /// <summary>
        /// These overloads only build a NotificationCard and hand it to the queueing overload; this
        /// one leaves the priority to the card's own constructor.
        /// </summary>
        public void ShowCard(string header, string description, string icon = null, string rareColor = null) {
            ShowCard(new NotificationCard(icon, header, description, rareColor));
        }

        public void ShowCard(string header, string description, string icon, NotificationCard.ePriority priority, string rareColor = null) {
            ShowCard(new NotificationCard(icon, header, description, priority, rareColor));
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        /// <summary>
        /// Update never replaces a showing card itself; a queued card, however urgent, waits until
        /// current is cleared by the timeout check below.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (notificationWindow != null) {
                if (current == null && queue.Count > 0) {
                    current = queue[0];
                    queue.RemoveAt(0);
                    notificationWindow.alpha = 1;
                    header.text = current.GetHeader()._();
                    // The card's icon string is a path looked up in the texture database; the
                    // recipe handler passes null here.
                    icon.sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(current.GetIcon());
                    EnableColor(current.GetRareColor());
                    description.text = current.GetDescription()._();
                    string add = current.GetAdditionalInfo();
                    if (string.IsNullOrEmpty(add)) {
                        additional.SetActive(false);
                    } else {
                        additional.SetActive(true);
                        additionalText.text = add;
                    }
                    // The sound event name is the card's sound key appended to
                    // "Play_Notification_".
                    AudioHelper.PostEvent("Play_Notification_" + current.GetSoundKey());
                }
                // The extra-info button is refreshed on every frame, not only when the card
                // appears, so a change to the card's additional info shows while it is up.
                if (current != null) {
                    string add = current.GetAdditionalInfo();
                    if (string.IsNullOrEmpty(add)) {
                        additional.SetActive(false);
                    } else {
                        additional.SetActive(true);
                        additionalText.text = add;
                    }
                    // A timed-out card hides the window and clears current, and the next queued
                    // card is shown on the following Update.
                    if (current.CheckTimeout()) {
                        notificationWindow.alpha = 0;
                        current = null;
                    } else {
                        current.OnUpdate();
                    }
                }
            }
        }

        public void AttachToEvents() {
            // The payload is read by position as set, subset and part. The part name is parsed
            // case-insensitively into a DetailType, and Enum.Parse throws when it names no member.
            GlobalEvents.AttachToEvent("EVENT_PART_UNLOCKED", delegate(string eventName, object[] objects) {
                CharacterTaskSet characterSet = objects[0] as CharacterTaskSet;
                CharacterTaskSubSet subSet = objects[1] as CharacterTaskSubSet;
                CharacterTaskPart part = objects[2] as CharacterTaskPart;
                ShowCard(
                    "_NARRATIVE_PART_UNLOCKED"._(),
                    part.name._(),
                    GameController.Service<MechDetailService>().GetIconPath(characterSet.name, subSet.name,
                        (MechDetailService.DetailType)System.Enum.Parse(typeof(MechDetailService.DetailType), part.name, true)),
                    NotificationCard.ePriority.NORMAL);
            });

            // Subtype unlocks always use the Head detail's icon for the subset.
            GlobalEvents.AttachToEvent("EVENT_SUBTYPE_UNLOCKED", delegate(string eventName, object[] objects) {
                CharacterTaskSet characterSet = objects[0] as CharacterTaskSet;
                CharacterTaskSubSet subSet = objects[1] as CharacterTaskSubSet;
                ShowCard(
                    "_NARRATIVE_SUBSET_UNLOCKED"._(),
                    subSet.name._(),
                    GameController.Service<MechDetailService>().GetIconPath(characterSet.name, subSet.name, MechDetailService.DetailType.Head),
                    NotificationCard.ePriority.NORMAL);
            });

            // Recipe unlocks are URGENT, have no icon, and take their shown name from the "name"
            // key of the recipe's section in the "items" config, or an empty string when that key
            // is absent.
            GlobalEvents.AttachToEvent("EVENT_RECIPE_UNLOCKED", delegate(string eventName, object[] objects) {
                string type = objects[0] as string;
                string recipeName = objects[1] as string;
                ShowCard(
                    "_NARRATIVE_RECIPE_UNLOCKED"._(),
                    ConfigDatabase.instance.GetSection("items", recipeName).GetString("name", "")._(),
                    null,
                    NotificationCard.ePriority.URGENT);
            });
        }
    }
}
