// Stand-in for Pigeon Coop Toolkit's TrailRenderer_Base (PigeonCoopToolkit.Effects.Trails): a trail that emits while Emit is set.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public abstract class TrailRenderer_Base : MonoBehaviour
    {
        public bool Emit = true;

        public void ClearSystem(bool emitState)
        {
            Emit = emitState;
        }
    }
}
