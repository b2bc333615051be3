/*
 * A constructor and a LoadGraph method, both with empty bodies.
 */
using UnityEngine;

namespace SydaVio.UI.UISystem.GlobalMap
{
    public class NavigationGraph
    {
        public NavigationGraph()
        {

        }

        public void LoadGraph()
        {

        }
    }
}
