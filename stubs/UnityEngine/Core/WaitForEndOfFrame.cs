// Stand-in for Unity's WaitForEndOfFrame (UnityEngine).
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
