/*
 * Shows or hides a purchase prompt whose button calls the purchase service's PurchaseCall. Only
 * when the purchase helper's build check passes, Update reads the purchase flag once per second.
 * It shows the prompt while nothing is purchased and hides it once a purchase is made.
 */
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Main.Services;

using Assets.Scripts.DalvetraHelper;

namespace SydaVio.Main.UI.UISystem
{
    public class UIPurchaseButton : UIWindow
    {
        private Button button;

        private float timeout;

        private Image image;

        private Text header;

        private Text descText;

        public override void Awake ()
        {
            base.Awake ();

            button = GetComponent<Button>();
            button.onClick.AddListener(() => 
                                       {
                DalvetraPurchaseService.Instance.PurchaseCall();  
            });
            
            image = GetComponent<Image>();

            header = transform.FindChild("header").GetComponent<Text>();
            descText = transform.FindChild("desc").GetComponent<Text>();

            // The labels' existing scene text is passed through T._ once, at Awake.
            header.text = T._(header.text);
            descText.text = T._(descText.text);

            SetActive(false);

            timeout = 0f;
        }

        /// <summary>
        /// Toggles the Button, the Image and the two Texts instead of the GameObject, so Update
        /// keeps running while the prompt is hidden. The early returns skip the event when the
        /// state already matches.
        /// </summary>
        public override void SetActive(bool flag)
        {
            if ((flag))
            {
                if (button.enabled)
                {
                    return;
                }
            }
            else if (!flag)
            {
                if (!button.enabled)
                {
                    return;
                }
            }

            GlobalEvents.Execute(EVENT_WINDOW_ACTIVE_CHANGED, new object[] { flag });

            button.enabled = flag;
            
            image.enabled = flag;
            
            header.enabled = flag;
            
            descText.enabled = flag;
        }

        public void Update()
        {
            if(!DalvetraPurchaseHelper.Instance.IsDalvetraBuild())
            {
                return;
            }

            // timeout accumulates frame time. Example: at 60 frames per second, the flag is
            // checked about every 60 frames.
            timeout += Time.deltaTime;

            if (timeout >= 1f)
            {
                timeout = 0f;

                bool purchaseGame = DalvetraPurchaseService.Purchase;

                Debug.Log("purchaseGame: " + purchaseGame);

                if (!purchaseGame)
                {
                    SetActive(true);
                }

                if(purchaseGame)
                {
                    SetActive(false);
                }
            }
        }
    }
}
