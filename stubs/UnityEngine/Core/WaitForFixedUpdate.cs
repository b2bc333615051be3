// Stand-in for Unity's WaitForFixedUpdate (UnityEngine).
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
