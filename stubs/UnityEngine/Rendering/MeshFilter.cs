// Stand-in for Unity's MeshFilter (UnityEngine): the shared mesh and the instance copy that `mesh` makes.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        Mesh shared;
        bool owned;
        public Mesh sharedMesh { get { return shared; } set { shared = value; owned = false; } }
        public Mesh mesh
        {
            get
            {
                if (shared == null) shared = new Mesh();
                else if (!owned) shared = shared.Copy();
                owned = true;
                return shared;
            }
            set { shared = value; owned = true; }
        }
    }
}
