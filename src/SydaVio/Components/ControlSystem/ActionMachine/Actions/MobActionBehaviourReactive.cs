using SydaVio.BTrees;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    // A behaviour tree pushed over the mob's own behaviour: it runs until the tree succeeds or fails.
    public class MobActionBehaviourReactive : MobActionBehaviour
    {
        public MobActionBehaviourReactive(GameObject obj, BTree tree) : base(obj, tree)
        {
            // Priority 1 places it above the base behaviour at 0.
            priority = 1;
            name = "reactive_behaviour";
        }

        public override bool Update()
        {
            if (tree == null)
            {
                // Without a tree the action ends at once.
                return true;
            }
            BTStatus status = tree.Process();
            // Any status other than success or failure keeps it running.
            return status == BTStatus.NODE_SUCCESS || status == BTStatus.NODE_FAILURE;
        }
    }
}
