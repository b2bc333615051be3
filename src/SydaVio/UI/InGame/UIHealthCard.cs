/*
 * Runs a floating health card that follows one game entity on screen. It shows a health fill, a
 * trailing "blink" fill that catches up after damage, the target's level coloured by danger, and
 * pooled effect icons. UIHealthCardManager fetches a card and calls AttachTarget. Each frame,
 * Update syncs health and level and hands the card back to the manager when the target dies, is
 * deactivated, is no longer visible, or stays un-hovered without effects until its timeout runs
 * out. LateUpdate places the card above the target. OnFetch and OnRelease reset alpha and effect
 * icons so a card can be reused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using SydaVio.Entities.Enemies;
using SydaVio.Services;
using SydaVio.Entities.Camera;
using SydaVio.Components.Character;
using SydaVio.Helpers;
using SydaVio.Core;
using SydaVio.Main.Components.Character.Interfaces;

namespace SydaVio.UI.InGame
{
    public class UIHealthCard : MonoBehaviour
    {      
        /// <summary>
        /// Last health fraction shown. It starts at 1, so the first drop below full health triggers
        /// the blink.
        /// </summary>
        private float currentValue = 1;
        /// <summary>
        /// Seconds left before an un-hovered card with no effects releases itself. Show overwrites
        /// it, and ResetTimeout only raises it.
        /// </summary>
        private float timeout = 1;

        private Text levelText;

        private Image fillHealth;
        private Image fillBlink;
        private Image dangerImage;
        private CanvasGroup canvasGroup;

        private GameEntity target;
        private HealthComponent health;

        private RectTransform rectTransform;
        private Transform effectContainer;
        private ILevelInterface levelInterface;

        /// <summary>
        /// Effect name to the image taken from the manager's effect pool. All of these images go
        /// back to that pool in OnRelease.
        /// </summary>
        Dictionary<string, GameObject> currentEffects = new Dictionary<string, GameObject>();

        /// <summary>
        /// Level recorded in AttachTarget, compared against the target's current level in Update.
        /// </summary>
        int currentLevel;

        public void Awake()
        {
            dangerImage = transform.FindChild("dangerImage").GetComponent<Image>();
			fillHealth = transform.FindChild("fillHealth").GetComponent<Image>();
			fillBlink = transform.FindChild("fillBlink").GetComponent<Image>();

            effectContainer = transform.FindChild("effectContainer");

            levelText = transform.FindChild("level").GetComponent<Text>();
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();

            // The trailing fill stays invisible until a health drop makes it blink.
            fillBlink.canvasRenderer.SetAlpha(0f);

            // With currentValue still 1, this takes the else branch and only aligns the blink fill
            // with the full health fill.
            SetupHealth(1f, true);
        }

        public void OnFetch()
        {
            canvasGroup.alpha = 0.9f;
            fillBlink.canvasRenderer.SetAlpha(0f); 
        }

        public void OnRelease()
        {
            target = null;
            canvasGroup.alpha = 0f;

            // Each effect image goes back to the manager's pool before the dictionary is cleared.
            // Without this, a reused card would hold stale icons.
            foreach(var effect in currentEffects)
                GameController.Service<UIHealthCardManager>().ReleaseEffect(effect.Value);

            currentEffects.Clear();
        }

        public void AddEffect(string effectName)
        {
            AddEffect(effectName, effectName);
        }

        public void AddEffect(string effectName, string imagename)
        {
            var path = "data/textures/icons/bafs/" + imagename + ".png";
            // Duplicate effect names are ignored, so one name never shows two icons.
            if (currentEffects.ContainsKey(effectName))
                return;

            var image = GameController.Service<UIHealthCardManager>().FetchEffect();
            
            // Pooled images are reparented into this card's container so they move with the card.
            image.GetComponent<RectTransform>().SetParent(effectContainer);
            image.GetComponent<RectTransform>().localPosition = Vector3.zero;
            image.GetComponent<Image>().sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(path);

            currentEffects.Add(effectName, image);
        }

        public void RemoveEffect(string effectName)
        {
            // Unknown names are ignored, so removal is safe to call repeatedly.
            if (!currentEffects.ContainsKey(effectName))
                return;

            GameController.Service<UIHealthCardManager>().ReleaseEffect(currentEffects[effectName]);
            currentEffects.Remove(effectName);
        }

        /// <summary>
        /// Shows the trailing fill at full alpha for 0.1 s, then fades it out over about 0.5 s,
        /// because time drops by twice deltaTime from 1. Each frame it lerps the trailing fill
        /// toward the health fill with weight 1 - time. At 60 fps that is about 30 frames, and the
        /// weight rises from near 0 to near 1.
        /// </summary>
        IEnumerator _BlinkDecrease()
        {
            fillBlink.canvasRenderer.SetAlpha(1f); 

            yield return new WaitForSeconds(0.1f);
            float time = 1f;

            while (time > 0f)
            {
                fillBlink.canvasRenderer.SetAlpha(time);
                fillBlink.fillAmount = Mathf.Lerp(fillBlink.fillAmount, fillHealth.fillAmount, 1f - time);
                time -= Time.deltaTime * 2f;
                yield return null;
            }
        }

        public void SetupHealth(float health, bool blink = true)
        {
            fillHealth.fillAmount = health;

            // Only drops with blink enabled start the animation. Restarting the coroutine lets
            // repeated hits begin a fresh blink. Rises, or calls with blink off, snap the trailing
            // fill to the new health.
            if (health < currentValue & blink)
            {
                StopAllCoroutines();
                StartCoroutine(_BlinkDecrease());
            }
            else
            {
                fillBlink.fillAmount = fillHealth.fillAmount;
            }
            currentValue = health;
        }

        public void Update()
        {
            if (target != null)
            {
                if(levelInterface != null)
                {
                    if(currentLevel != levelInterface.GetLevel())
                    {
                        levelText.text = levelInterface.GetLevel().ToString();
                        // Danger means more than 3 levels above the player. A level 8 target
                        // against a level 4 player gives 5 > 4, which is dangerous; a level 7
                        // target gives 4 > 4, which is not.
                        var isStonger = levelInterface.GetLevel() - 3 > GameController.instance.playerEntity.levelManager.GetLevel();


                        levelText.color = isStonger ? Color.red : Color.white;
                        dangerImage.enabled = isStonger;
                    }
                }

                // Update values
                if (health.GetPercentAmount() != currentValue)
                {
                    // The card redraws only when the exact percentage changes, and blink is on so
                    // damage shows the trailing fill.
                    SetupHealth(health.GetPercentAmount(), true);
                }

                // Mark for deletion
                if (health.GetState() == HealthComponent.HEALTH_STATE.STATE_DEATH || !health.gameObject.activeSelf || !health.Entity.IsVisible())
                {
                    Release();
                }
                else
                {
                    // The countdown runs only while the cursor is on another target and no effects
                    // are attached. A card showing effects never times out.
                    if (GameController.Service<CursorTarget>().GetCurrentTarget() != target && currentEffects.Count == 0)
                    {
                        timeout -= Time.deltaTime;
                        if (timeout < 0)
                        {
                            Release();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so the card tracks the target's
        /// position for this frame.
        /// </summary>
        public void LateUpdate()
        {
            if (target != null)
            {
                CalculatePosition();
            }
        }

        /// <summary>
        /// Lifts the target's position by its height plus the optional "healthHeightOffset" config
        /// value (default 0), then converts that point to screen space for the card.
        /// </summary>
        public void CalculatePosition()
        {
            // Calculate onscreen position and transform object
            rectTransform.position = CameraEntity.mainCamera.WorldToScreenPoint(target.transform.position + Vector3.up * (target.height + target.config.GetFloat("healthHeightOffset", 0)));
        }

        public void AttachTarget(GameEntity target)
        {
            // Stops any blink still running from a previous target of this pooled card.
            StopAllCoroutines();
            this.target = target;

            health = target.GetComponent<HealthComponent>();
            levelInterface = target.GetComponent<ILevelInterface>();
            
            // Targets without a level interface get blank level text and no danger marker.
            if (levelInterface != null)
            {
                currentLevel = levelInterface.GetLevel();
                levelText.text = levelInterface.GetLevel().ToString();
                var isStonger = levelInterface.GetLevel() - 3 > GameController.instance.playerEntity.levelManager.GetLevel();

                levelText.color = isStonger ? Color.red : Color.white;
                dangerImage.enabled = isStonger;
                
            }
            else
            {
                levelText.text = "";
                dangerImage.enabled = false;
            }

            // Setup Healthbar
            SetupHealth(health.GetPercentAmount(), false);
        }

        public GameEntity GetTarget()
        {
            return target;
        }

        /// <summary>
        /// The manager removes this card from its active list and returns it to the card pool.
        /// </summary>
        public void Release()
        {
            GameController.Service<UIHealthCardManager>().ReleaseCard(this.gameObject);
        }

        /// <summary>
        /// Sets the timeout outright, even if that shortens it.
        /// </summary>
        public void Show(float timeout = 10)
        {
            this.timeout = timeout;
        }

        /// <summary>
        /// Only raises the timeout. With 3 s left, ResetTimeout(10) gives 10; with 12 s left, it
        /// stays at 12.
        /// </summary>
        public void ResetTimeout(float timeout = 10)
        {
            if (this.timeout < timeout)
            {
                this.timeout = timeout;
            }
        }
    }
}
