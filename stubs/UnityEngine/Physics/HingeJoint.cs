// Stand-in for Unity's HingeJoint (UnityEngine): a component that holds no simulation here.
namespace UnityEngine
{
    public class HingeJoint : Component
    {
    }
}
