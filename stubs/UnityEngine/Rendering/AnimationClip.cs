// Stand-in for Unity's AnimationClip asset (UnityEngine). No clip asset exists here, so a clip carries no curves:
// it has a length, and sampling it leaves the object as it is.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }

        public void SampleAnimation(GameObject go, float time)
        {
        }
    }
}
