using SydaVio.Interfaces;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Component who can be eatable
    /// </summary>
    public class EnvironmentEatComponent : BaseComponent, IEatable
    {
        /// <summary>
        /// Is eatable flag
        /// </summary>
        bool isEatable;

        /// <summary>
        /// Is this object eatable
        /// </summary>
        public bool IsEatable()
        {
            return isEatable;
        }

        /// <summary>
        /// Eating only forwards an "OnEat" state event, so nothing happens without an environment
        /// state component.
        /// </summary>
        public void OnEat(GameEntity source)
        {
            var environmentStateComponent = GetComponent<EnviromentStateComponent>();
            if (environmentStateComponent != null)
            {
                environmentStateComponent.OnStateEvent("OnEat");
            }
        }

        /// <summary>
        /// Set eatable flag
        /// </summary>
        /// <param name="flag">Flag to set</param>
        public void SetEatableFlag(string flag)
        {
            isEatable = flag == "true";
        }

        /// <summary>
        /// Load component
        /// </summary>
        /// <param name="storage">Where store data</param>
        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            // Defaults to eatable. This class does not save the flag, so a SetEatableFlag change
            // is replaced by config on every load.
            isEatable = Entity.config.GetBool("isEatable", true);
        }
    }
}
