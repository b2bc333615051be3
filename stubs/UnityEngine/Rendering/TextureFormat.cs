// Stand-in for Unity's TextureFormat (UnityEngine).
namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
}
