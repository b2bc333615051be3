// Stand-in for Unity's Coroutine (UnityEngine).
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float until;
        internal int frame;
        internal long tick;
        internal bool done;
        internal Coroutine parent;
    }
}
