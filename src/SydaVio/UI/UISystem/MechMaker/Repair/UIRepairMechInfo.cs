/*
 * Shows the selected entity's mech type as a background and its head, body, hand and leg icons.
 * Awake finds four icon images and four background images by child path. EnableBackground turns on
 * only the background whose GameObject name equals the given set. SetMech passes the mech type and
 * each part id to MechDetailService.GetIconOn.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.MechMaker.Repair
{
    public class UIRepairMechInfo : UIControl
    {
        private Image headIcon;
        private Image bodyIcon;
        private Image handIcon;
        private Image legIcon;

        private Image crystalBackground;
        private Image ironBackground;
        private Image stoneBackground;
        private Image woodBackground;

        public override void Awake()
        {
            base.Awake();

            // Each icon image is the first Image found under that part's "Icon" child.
            headIcon = transform.FindChild("Head/Icon").GetComponentInChildren<Image>();
            bodyIcon = transform.FindChild("Body/Icon").GetComponentInChildren<Image>();
            handIcon = transform.FindChild("Hand/Icon").GetComponentInChildren<Image>();
            legIcon = transform.FindChild("Leg/Icon").GetComponentInChildren<Image>();

            crystalBackground = transform.FindChild("MechIcon/Crystal").GetComponent<Image>();
            stoneBackground = transform.FindChild("MechIcon/Stone").GetComponent<Image>();
            ironBackground = transform.FindChild("MechIcon/Iron").GetComponent<Image>();
            woodBackground = transform.FindChild("MechIcon/Wood").GetComponent<Image>();
        }

        /// <summary>
        /// For example, set "Iron" turns on only the object named Iron; a set that matches no name
        /// leaves all four backgrounds off.
        /// </summary>
        public void EnableBackground(string set)
        {
            crystalBackground.gameObject.SetActive(crystalBackground.name == set);
            stoneBackground.gameObject.SetActive(stoneBackground.name == set);
            ironBackground.gameObject.SetActive(ironBackground.name == set);
            woodBackground.gameObject.SetActive(woodBackground.name == set);
        }

        public void SetMech(CharacterEntity entity)
        {
            // The background comes from GetMechType, while the icons use the component's MechType
            // field.
            EnableBackground(entity.GetMechType());

            MechMakerComponent component = entity.GetComponent<MechMakerComponent>();

            MechDetailService detailService = GameController.instance.serviceManager.GetService<MechDetailService>();

            headIcon.sprite = detailService.GetIconOn(component.MechType, component.GetHead(), MechDetailService.DetailType.Head);
            bodyIcon.sprite = detailService.GetIconOn(component.MechType, component.GetBody(), MechDetailService.DetailType.Body);
            handIcon.sprite = detailService.GetIconOn(component.MechType, component.GetHands(), MechDetailService.DetailType.Hand);
            legIcon.sprite = detailService.GetIconOn(component.MechType, component.GetLegs(), MechDetailService.DetailType.Leg);
        }
    }
}
