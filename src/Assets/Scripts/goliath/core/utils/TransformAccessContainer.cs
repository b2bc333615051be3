using UnityEngine;

namespace Assets.Scripts.goliath.core.utils
{
    // Lets TransformExtensions.AdvancedFind reach transforms kept outside the object's hierarchy (detached
    // parts): each listed transform matches by its name, or holds the path below it.
    public class TransformAccessContainer : MonoBehaviour
    {
        public Transform[] transforms = new Transform[0];

        public Transform Find(string path)
        {
            foreach (Transform t in transforms)
            {
                // Destroyed or unassigned entries are skipped.
                if (t == null)
                {
                    continue;
                }
                // An entry whose own name equals the path matches first, otherwise the path is
                // looked up below it; the first hit in array order wins.
                Transform found = t.name == path ? t : t.Find(path);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
