/*
 * Loads this entity from stored space data and adds the components its config lists. It then
 * attaches a control script component, but only when the config names a controlScript and the
 * object does not already have one.
 */
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Entities
{
    public class EnviromentEntity : GameEntity
    {
        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);
            LoadComponentsFromConfig(storage);

            if (base.GetComponent<SydaVio.Components.GDS.GDSControlScript>() == null && !string.IsNullOrEmpty(config.GetString("controlScript", "")))
            {
                base.gameObject.AddComponent<SydaVio.Components.GDS.GDSControlScript>().OnLoad(storage);
            }
        }
    }
}
