/*
 * Runs the player character HUD panel. It holds a portrait icon tinted by health, the main health
 * bar, a separate non-standard bar for a buff amount, level text with an experience fill, and a
 * pooled row of buff icons keyed by name. Awake finds the children by path and attaches the bar
 * and pool components. OnServiceStart reads the starting level and experience from the player's
 * level manager. Update shows the "LBBar" object only while gamepad input is active.
 */
using UnityEngine;
using SydaVio.Services;
using UnityEngine.UI;
using SydaVio.Entities.Player;
using System.Linq;
using SydaVio.Components.Character;
using System.Collections.Generic;
using SydaVio.Core;

namespace SydaVio.UI.InGame.Character
{
    public class UICharacterPanel : MonoBehaviourService
    {
        /// <summary>
        /// Bars that follow the character's health in SetupAmount. It holds only the main bar, so
        /// BafHealthBar is driven separately by SetupBufAmount.
        /// </summary>
        readonly List<UICharacterHealthBar> bars = new List<UICharacterHealthBar>();
        /// <summary>
        /// Buff name to the pooled icon shown for it. It keeps one icon per name and lets RemoveBaf
        /// find the icon to hand back to BafPool.
        /// </summary>
        readonly Dictionary<string, GameObject> currentBafs = new Dictionary<string, GameObject>();

        public Image iconImage;
        public UICharacterHealthBar bar;
        public UICharacterHealthBar BafHealthBar;

        public UICharacterHealthBar inventoryHealthBar;
        Text inventoryHpText;
        Text characterLevel;
        Image characterLevelFilling;
        public ObjectPool BafPool;

        GameObject lbBar;

        public void Awake()
        {
            iconImage = transform.FindChild("Panel 2").GetComponent<Image>();
            bar = transform.FindChild("HealthBar").gameObject.AddComponent<UICharacterHealthBar>();
            BafPool = transform.FindChild("Bafs").gameObject.AddComponent<ObjectPool>();
            // The pool's first child is the template, and 5 is passed as the pool's initial size.
            BafPool.Setup(BafPool.transform.GetChild(0).gameObject, 5);
            BafHealthBar = transform.FindChild("BafHealthBar").gameObject.AddComponent<UICharacterHealthBar>();
            // Set right after AddComponent, so it takes effect before Start. Start then zeroes the
            // value and skips the marker.
            BafHealthBar.StandartBar = false;
            
            
            bars.Add(bar);
            characterLevel = transform.FindChild("level/Text").GetComponent<Text>();
            characterLevelFilling = transform.FindChild("level/Panel").GetComponent<Image>();
            lbBar = transform.FindChild("LBBar").gameObject;
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();

            // Each link is checked because the panel may update before the game controller or the
            // input service exists.
            if (lbBar != null && GameController.instance != null && GameController.instance.inputService != null)
            {
                var isGamepad = GameController.instance.inputService.IsGamepad();

                // SetActive is called only when the desired state differs from the current one, so
                // nothing changes on frames where the input device stays the same.
                if (GameController.instance.inputService.IsGamepad() && !lbBar.activeSelf)
                {
                    lbBar.SetActive(true);
                }
                else
                    if (!isGamepad && lbBar.activeSelf)
                    {
                        lbBar.SetActive(false);
                    }
            }
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();
            // Needs GameController.instance.playerEntity and its levelManager to exist by the time
            // the service starts.
            SetupLevel(GameController.instance.playerEntity.levelManager.GetLevel());
            SetupExp(GameController.instance.playerEntity.levelManager.GetExpAmount());
        }

        public void SetupLevel(int level)
        {
            characterLevel.text = level.ToString();
        }

        public void SetupExp(float amount)
        {
            // Experience is expected as a fraction. For example, 1.3 fills the bar fully and -0.2
            // empties it.
            characterLevelFilling.fillAmount = Mathf.Clamp01(amount);
        }

        public void SetupIcon(string icon)
        {
            iconImage.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(icon);
        }

        public void SetupBufAmount(float amount)
        {
            BafHealthBar.SetValue(amount);
        }

        public void SetupAmount(float amount)
        {
            // The amount is a health fraction: 1 gives white, 0 gives red, and 0.5 gives the
            // colour halfway between.
            iconImage.color = Color.Lerp(Color.white, Color.red, 1 - amount);
            bars.ForEach(x => x.SetValue(amount));


            var character = GameController.instance.playerEntity.GetCurrentCharacter();

            if (character == null) return;

            var health = character.GetComponent<HealthComponent>();
          
        }

        public void AddBaf(string bafname)
        {
            AddBaf(bafname, bafname);
        }

        public void AddBaf(string bafname, string imagename)
        {
            // A second call with an already used name is ignored, even if it gives a different
            // image name.
            if (currentBafs.ContainsKey(bafname))
                return;
            var image = BafPool.Fetch();
            image.name = bafname;
            // The sprite path comes from the image name, for example "poison" becomes
            // "data/textures/icons/bafs/poison.png".
            image.GetComponent<Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/bafs/" + imagename + ".png");
            image.transform.position = Vector3.zero;
            image.SetActive(true);
            currentBafs.Add(bafname, image);
            
        }

        public void RemoveBaf(string bafname)
        {
            GameObject baf;
            // The icon is deactivated and returned to the pool before its entry is removed, so the
            // name can be added again later.
            if (currentBafs.TryGetValue(bafname, out baf) && baf != null)
            {
                baf.gameObject.SetActive(false);
                BafPool.Release(baf.gameObject);
                currentBafs.Remove(bafname);
            }
        }

        public void ClearBafs()
        {
            // The keys are copied first because RemoveBaf removes entries from the dictionary
            // being walked.
            currentBafs.Keys.ToList().ForEach(RemoveBaf);
        }
    }
}
