// Stand-in for Final IK's GrounderIK (RootMotion.FinalIK): the foot-grounding component the game switches on and off; no solving here.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class GrounderIK : MonoBehaviour
    {
    }
}
