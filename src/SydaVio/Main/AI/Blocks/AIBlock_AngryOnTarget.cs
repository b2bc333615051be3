
/*
 * Behaviour-tree leaf that, on a visit while ready, looks up the key named by its "var" config in
 * the parent's storage and adds the stored entity as a target.
 */
namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_AngryOnTarget : BTrees.BTNode
    {
        public AIBlock_AngryOnTarget(GameEntity entity)
            : base(entity)
        {
        }

        public override void Visit()
        {
            if (status == BTrees.BTStatus.NODE_READY)
            {
                string variableName = GetConfigString("var", null);

                // Fails without adding a target when the parent's storage has no entry under that
                // key.
                if (parent.storage.ContainsKey(variableName))
                {
                    entity.AddTarget((GameEntity)parent.storage[variableName]);
                    status = BTrees.BTStatus.NODE_SUCCESS;
                }
                else
                {
                    status = BTrees.BTStatus.NODE_FAILURE;
                }
            }
        }
    }  
}
