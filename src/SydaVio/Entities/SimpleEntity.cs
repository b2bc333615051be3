/*
 * A construction entity that loads the components listed in its config during Awake, before any
 * Load call, instead of at load time.
 */
using UnityEngine;

namespace SydaVio.Entities
{
    public class SimpleEntity : Constructions.SimpleConstructionEntity
    {
        public override void Awake()
        {
            base.Awake();

            LoadComponentsFromConfig();
        }

        public override void Load(Zentevel.WorldStream.Grid.SpaceStorage storage)
        {
            base.Load(storage);
        }
    }
}
