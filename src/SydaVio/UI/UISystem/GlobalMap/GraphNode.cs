/*
 * An empty type whose only member is a parameterless constructor.
 */
using UnityEngine;

namespace SydaVio.UI.UISystem.GlobalMap
{
    public class GraphNode
    {
        public GraphNode()
        {
        }
    }
}
