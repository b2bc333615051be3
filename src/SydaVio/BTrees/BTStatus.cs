/*
 * Declares behavior-tree node statuses and the node-condition delegate signature.
 */
namespace SydaVio.BTrees
{
    public delegate bool BTConditionalDelegate(GameEntity entity, BTNode node);

    public enum BTStatus
    {
        NODE_FAILURE,
        NODE_RUNNING,
        NODE_SUCCESS,
        NODE_READY
    }
}
