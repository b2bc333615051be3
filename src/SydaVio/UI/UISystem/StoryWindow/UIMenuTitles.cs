/*
 * Scrolling titles screen built from a text file. Awake clones a template row for each line of the
 * file. While the window is active it fades in, scrolls from top to bottom at a fixed rate and
 * then fades out. It deactivates itself when it reaches the end or is closed with Escape or the
 * right button.
 */
using System;
using System.Linq;
using System.Text;
using SydaVio.UI.UISystem.Base;
using SydaVio.Libs.Input;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.StoryWindow
{
    class UIMenuTitles : UIWindow
    {
        public const string inputlayer = "titleswindow";

        ScrollRect rect;
        CanvasGroup canvasGroup;

        public override void Awake() {
            base.Awake();
            rect = base.GetComponent<ScrollRect>();
            // The template row is the second child of the first child; it is hidden after cloning
            // so only the copies show.
            GameObject original = base.transform.GetChild(0).GetChild(1).gameObject;
            CreateTitles(original);
            original.gameObject.SetActive(false);
            canvasGroup = base.GetComponent<CanvasGroup>();
        }

        float targetAlpha = 1;
        /// <summary>
        /// Scroll rate in normalized units per second: 0.03 takes about 33 seconds from top to
        /// bottom, whatever the content length.
        /// </summary>
        float speed = 0.03f;

        /// <summary>
        /// Blank lines are skipped. Text before the first ':' goes left; the text after it is split
        /// on ',' and shown one item per line, so "A: b, c" gives "A" and "b\nc". A line without
        /// ':' gets an empty right side, and anything after a second ':' is dropped.
        /// </summary>
        public void CreateTitles(GameObject original)
        {
            string[] titles = System.IO.File.ReadAllLines(TranslationsDataBase.GetTitlePath(), Encoding.UTF8);
            foreach (string data in titles)
            {
                string line = data.Trim();
                if (!string.IsNullOrEmpty(line))
                {
                    string[] conetent = line.Split(new char[] { ':' });
                    if (conetent.Length == 1)
                    {
                        conetent = new string[] {
                            conetent[0], ""
                        };
                    }
                    conetent[0] = conetent[0].Trim();
                    conetent[1] = conetent[1].Trim();
                    GameObject temp = GameObject.Instantiate(original);
                    temp.transform.GetComponent<RectTransform>().SetParent(original.transform.parent.GetComponent<RectTransform>());
                    temp.transform.FindChild("left").GetComponent<Text>().text = conetent[0];

                    var lst = conetent[1].Split(new char[] { ',' });
                    for (int i = 0; i < lst.Length; i++)
                    {
                        lst[i] = lst[i].Trim();
                    }
                    temp.transform.FindChild("right").GetComponent<Text>().text = string.Join("\n",lst);
                }
            }
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);
            if (!InputService.instance.ContainsFrame(inputlayer) & flag)
            {
                InputService.instance.PushFrame(inputlayer);
            }
            if (!flag)
            {
                InputService.instance.RemoveFrame(inputlayer);
            }
            if (flag)
            {
                // Reopening restarts the fade-in from 0 and the scroll from the top.
                targetAlpha = 1;
                canvasGroup.alpha = 0;
                rect.verticalNormalizedPosition = 1;
            }
        }

        public void Update()
        {
            if (base.isActiveAndEnabled)
            {
                // Exponential approach to targetAlpha. A fade-out counts as finished once alpha is
                // at or below 0.1 with target 0, and the window then deactivates.
                canvasGroup.alpha =  Mathf.Lerp(canvasGroup.alpha, targetAlpha, Time.deltaTime * 10);
                if (targetAlpha == 0 && canvasGroup.alpha <= 0.1f)
                {
                    SetActive(false);
                }
                if (InputService.instance.RightButtonWasPressed(inputlayer) || InputService.instance.GetKeyDown(KeyCode.Escape, inputlayer))
                {
                    Close();
                }
                rect.verticalNormalizedPosition = rect.verticalNormalizedPosition - Time.deltaTime * speed;
                if (rect.verticalNormalizedPosition <= 0)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Starts the fade-out; Update calls SetActive(false) once alpha drops to 0.1.
        /// </summary>
        public void Close()
        {
            targetAlpha = 0;
        }
    }
}
