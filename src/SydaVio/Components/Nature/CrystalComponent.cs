/*
 * Looks up the sibling environment state component once on Awake and keeps it in a field;
 * per-frame updates run only the base behaviour.
 */
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Component of crystal environment objects
    /// </summary>
    public class CrystalComponent : BaseComponent
    {
        private EnviromentStateComponent m_NatureComponent;

        public override void Awake()
        {
            base.Awake();
            m_NatureComponent = GetComponent<EnviromentStateComponent>();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }
    }
}
