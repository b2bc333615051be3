// Stand-in for Unity's WindZone (UnityEngine).
namespace UnityEngine
{
    public class WindZone : Component
    {
    }
}
