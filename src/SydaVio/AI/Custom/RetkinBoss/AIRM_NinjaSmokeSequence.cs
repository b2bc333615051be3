/*
 * Runs the Retkin boss smoke move when an intent for it is present. The single condition child
 * stores the priority enemy under "target" in this sequence's storage when one exists. It then
 * passes only if an intent matching the configured "intent" names is present, a target exists and
 * the reload has expired. After that, the smoke child runs with the configured "effects" and
 * "reload". RequestInterrupt applies the same test. Stop clears the stored intent.
 */
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem.Components;
using SydaVio.Main.AI.RootMotion;
using System.Xml;
using UnityEngine;

namespace SydaVio.AI.Custom.RetkinBoss
{
	public class AIRM_NinjaSmokeSequence : BTSequence
	{
	    private IntentHandler intentHandler;

		public AIRM_NinjaSmokeSequence(GameEntity entity) : base(entity, null)
		{
            intentHandler = entity.GetComponent<IntentHandler>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            childNodes = new BTNode[] {
				new BTConditionalNode(entity, (GameEntity a, BTNode b) => {

                    if (entity.IsHaveTarget())
                    {
                        // The target is written before the intent check, so it can be stored even
                        // on ticks where the condition then fails.
                        storage["target"] = entity.GetPriorityEnemy();
                    }

                    return CheckIntent() && entity.IsHaveTarget() && CheckReload();
                }),
                new AIRM_NinjaSmoke(entity, GetConfigStringArray("effects"), GetConfigFloat("reload", 0f)),
            };
			SetParentToChilds();
		}

        public override bool RequestInterrupt()
        {
            return CheckIntent() && entity.IsHaveTarget() && CheckReload();
        }

        public override bool CanInterrupt()
        {
            // Returning false reports the move as not interruptible once it has started.
            return false;
        }

	    private bool CheckIntent()
	    {
	        return intentHandler.HaveIntentForMe(GetConfigStringArray("intent"));
	    }

        public override void Stop()
        {
            // Clears only "intent". The stored "target" is left in place.
            storage["intent"] = null;
        }
    }
}
