// Stand-in for Unity's YieldInstruction (UnityEngine).
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
