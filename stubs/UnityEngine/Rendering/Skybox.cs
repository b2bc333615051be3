// Stand-in for Unity's Skybox component (UnityEngine).
namespace UnityEngine
{
    public class Skybox : Behaviour
    {
    }
}
