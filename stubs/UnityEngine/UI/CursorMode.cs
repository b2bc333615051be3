// Stand-in for Unity's CursorMode (UnityEngine).
namespace UnityEngine
{
    public enum CursorMode { Auto, ForceSoftware }
}
