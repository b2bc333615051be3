// Stand-in for Unity's Behaviour (UnityEngine).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour b) MonoBehaviour.Refresh(b);
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && go != null && go.activeInHierarchy; } }
    }
}
