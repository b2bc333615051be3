using SydaVio.BTrees;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    // A mob's behaviour tree as an action: ticks the tree each frame and never ends by itself (the idle action of
    // enemies). Outranked, it stops the tree's running nodes; it starts the tree afresh when it runs again.
    public class MobActionBehaviour : BaseAction
    {
        protected BTree tree;

        /// <summary>
        /// Priority 0, below the reactive behaviour's 1.
        /// </summary>
        public MobActionBehaviour(GameObject obj, BTree tree) : base(0, true, "behaviour")
        {
            this.tree = tree;
        }

        public BTree GetTree()
        {
            return tree;
        }

        public void SetTree(BTree tree)
        {
            // Resets the old tree first so its running nodes stop before it is replaced.
            ResetTree();
            this.tree = tree;
        }

        public void ResetTree()
        {
            if (tree != null)
            {
                tree.Reset();
            }
        }

        public override void OnStopRunning()
        {
            base.OnStopRunning();
            // Resetting here makes the next run start the tree from the beginning.
            ResetTree();
        }

        public override bool Update()
        {
            if (tree != null)
            {
                tree.Process();
            }
            // Returning false keeps the action running forever.
            return false;
        }

        public override void OnEvent(object data)
        {
            if (tree != null)
            {
                tree.OnEvent(data);
            }
        }
    }
}
