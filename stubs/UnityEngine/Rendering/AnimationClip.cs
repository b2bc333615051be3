// Stand-in for Unity's AnimationClip asset (UnityEngine).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }
}
