/*
 * Drives one on-scene notification panel that shows a header and body for a set time, fading in
 * over the first second and out over the last. OnServiceStart must run before any Show call,
 * because it finds the "LevelNotification" object and its Header and Content text children, then
 * hides the panel. Each Show overload sets the texts, resets alpha to zero and restarts the
 * countdown. Update then consumes the countdown every frame.
 */
using System.Collections.Generic;

using UnityEngine;

using SydaVio.Core;
using SydaVio.WorldGenerator.Containers;
using SydaVio.WorldGenerator;
using UnityEngine.UI;
using SydaVio.Helpers;


namespace SydaVio.Services
{
    /// <summary>
    /// Сервис показа нотификаций о повышения уровня и тайтлов
    /// </summary>
    public class LevelNotificationService : BaseService
    {
        GameObject notification;
        Text header;
        Text content;

        CanvasGroup canvasGroup;

        public LevelNotificationService()
        {
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();
            notification = GameObject.Find("LevelNotification");
            canvasGroup = notification.GetComponent<CanvasGroup>();

            header = notification.transform.FindChild("Header").GetComponent<Text>();
            content = notification.transform.FindChild("Content").GetComponent<Text>();

            notification.SetActive(false);
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        /// <summary>
        /// Remaining and total display time in seconds. Elapsed time is the difference between
        /// them.
        /// </summary>
        float currentTimeout = 0;
        float maxCurrentTimeout = 0;

        /// <summary>
        /// When set, the fade-in is skipped and the panel appears at full alpha at once.
        /// </summary>
        bool instantMode = false;

        public void Show(string message, float timeout = 8)
        {
            header.text = T._(message);
            content.text = "";
            notification.SetActive(true);
            canvasGroup.alpha = 0;
            maxCurrentTimeout = timeout;
            currentTimeout = timeout;
            instantMode = false;
        }

        public void ShowInstant(string message,string content, float timeout = 8)
        {
            // Show resets instantMode to false, so the flag has to be set after that call.
            Show(message, content, timeout);
            instantMode = true;
        }

        public void Show(string headertext,string contenttext, float timeout = 8)
        {
            header.text = T._(headertext);
            content.text = T._(contenttext);
            notification.SetActive(true);
            canvasGroup.alpha = 0;
            maxCurrentTimeout = timeout;
            currentTimeout = timeout;
            instantMode = false;
        }


        public void Show(int level, int moneyReward)
        {

            // This overload always runs for 5 seconds and leaves instantMode untouched, so it
            // keeps whatever mode the previous show left behind.
            string headertext = T._("_NARRATIVE_LEVEL_UP_HEADER");
            string content = T._("_NARRATIVE_LEVEL_UP_CONTENT");

            header.text = StringHelper.Template(headertext, new Dictionary<string,string>() { { "level",level.ToString() } });
            this.content.text = StringHelper.Template(content, new Dictionary<string, string>() { { "money", moneyReward.ToString() }, { "hp", "+20%" } });

            notification.SetActive(true);
            canvasGroup.alpha = 0;

            maxCurrentTimeout = 5f;
            currentTimeout = 5f;
        }

        public override void Update()
        {
            if (currentTimeout > 0)
            {
                currentTimeout -= Time.deltaTime;

                // Example with an 8 s timeout: at 0.5 s elapsed, alpha is 0.5. From 1 s elapsed
                // until 1 s remains, alpha is 1. In the last second, alpha equals the remaining
                // time and drops toward 0.
                if (maxCurrentTimeout - currentTimeout < 1 && !instantMode)
                {
                    canvasGroup.alpha = Mathf.Clamp01((maxCurrentTimeout - currentTimeout));
                }
                else if(currentTimeout > 1)
                {
                    canvasGroup.alpha = 1;
                }
                else
                {
                    canvasGroup.alpha = currentTimeout;
                }

                // Once the countdown passes below zero the panel is hidden, and Update stops
                // touching alpha until the next Show.
                if (currentTimeout < 0)
                {
                    notification.SetActive(false);
                }
            }
        }
    }
}
