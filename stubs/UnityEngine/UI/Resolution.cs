// Stand-in for Unity's Resolution (UnityEngine).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }
}
