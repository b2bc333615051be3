// Stand-in for Apex Path's UnitComponent (Apex.Units): the unit's size as the pathfinder sees it.
using UnityEngine;

namespace Apex.Units
{
    public class UnitComponent : MonoBehaviour
    {
        public float radius = 0.5f;
    }
}
