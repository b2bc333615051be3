// Stand-in for Final IK's CCDIK (RootMotion.FinalIK): the IK component the game switches on and off; no solving here.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class CCDIK : MonoBehaviour
    {
    }
}
