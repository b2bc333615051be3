// Stand-in for Unity's Projector (UnityEngine).
namespace UnityEngine
{
    public class Projector : Behaviour
    {
        public float orthographicSize { get; set; } = 10f;
        public float aspectRatio { get; set; } = 1f;
    }
}
