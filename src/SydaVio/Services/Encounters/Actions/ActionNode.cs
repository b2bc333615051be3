/*
 * Creates encounter actions from XML. LoadAction reads the node's "class" attribute, resolves it
 * through CodeLoader and calls that type's constructor taking the XmlNode. XmlInclude lets
 * XmlSerializer handle the SpawnAround and StartDialogue subclasses, which override Do to act.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using SydaVio.Entities.Enemies;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Extensions;
using SydaVio.DamageSystem;
using SydaVio.DialogueSystem;

namespace SydaVio.Services.Encounters.Actions {
    [XmlInclude(typeof(SpawnAround))]
    [XmlInclude(typeof(StartDialogue))]
    public class ActionNode {

        public ActionNode() { }

        public ActionNode(XmlNode node) { }

        public virtual void Do(params object[] param) { }

        public static ActionNode LoadAction(XmlNode node) {
            var clsName = node.Attributes["class"].Value;
            var action = Activator.CreateInstance(CodeLoader.instance.LoadClass(clsName), new object[] { node }) as ActionNode;
            return action;
        }
    }
}
