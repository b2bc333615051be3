/*
 * Shows a dialogue when an encounter fires. The constructor reads the "dialogue" attribute, and Do
 * takes the first parameter as the source entity and uses its "dialogueIcon" config value as the
 * icon.
 */
using System.Xml;
using System.Xml.Serialization;
using SydaVio.Core;
using SydaVio.DialogueSystem;
using SydaVio.Entities;
using SydaVio.UI.UISystem;
using UnityEngine;

namespace SydaVio.Services.Encounters.Actions {

    public class StartDialogue : ActionNode {

        [XmlElement]
        public XmlNode node;

        [XmlAttribute]
        public string dialogue;

        public StartDialogue() { }

        public StartDialogue(XmlNode node = null) : base(node) {
            this.node = node;
            if (node == null) return;
            dialogue = node.Attributes["dialogue"].Value;
        }

        public override void Do(params object[] param) {
            // A first parameter that is not a GameEntity shows nothing.
            var entity = param[0] as GameEntity;
            if (entity != null) {
                GameController.Service<DialoguesService>().Show(entity.config.GetString("dialogueIcon", ""), dialogue);
            }
        }
    }
}
