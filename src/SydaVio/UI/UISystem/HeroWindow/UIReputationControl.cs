/*
 * Shows the reputation values for the robot, daemon and fox fractions as numbers in three child
 * text labels. Awake finds the labels, subscribes to REPUTATION_CHANGED and fills them
 * immediately, so they are correct before any change event arrives.
 */
using SydaVio.Core;
using SydaVio.Main.Services;
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow
{
    public class UIReputationControl : UIControl
    {

        private Text robotText;
        private Text daemonText;
        private Text foxText;
        
        public override void Awake()
        {
            base.Awake();
            robotText = transform.FindChild("robot/text").GetComponent<Text>();
            daemonText = transform.FindChild("daemon/text").GetComponent<Text>();
            foxText = transform.FindChild("fox/text").GetComponent<Text>();

            // The handler ignores the event arguments and rereads all three values from
            // ReputationService.
            GlobalEvents.AttachToEvent("REPUTATION_CHANGED", (s, objects) =>  UpdateReputation());

            this.UpdateReputation();
        }

        public void UpdateReputation()
        {
            robotText.text = GameController.Service<ReputationService>().GetReputation(ReputationService.eFraction.ROBOT).ToString();
            daemonText.text = GameController.Service<ReputationService>().GetReputation(ReputationService.eFraction.DAEMON).ToString();
            foxText.text = GameController.Service<ReputationService>().GetReputation(ReputationService.eFraction.FOX).ToString();

        }



    }
}
