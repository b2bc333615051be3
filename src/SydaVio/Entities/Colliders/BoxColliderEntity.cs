/*
 * Adds a PathLocker component to the object after the base Awake runs.
 */
using SydaVio.Components.Nature;

namespace SydaVio.Entities.Colliders
{
    public class BoxColliderEntity : GameEntity
    {
        public override void Awake()
        {
            base.Awake();
            gameObject.AddComponent<PathLocker>();
        }
    }
}
