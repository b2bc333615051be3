/*
 * A totem that blocks pathing around itself by its radius and spawns a SnowTrollTotemSkull on load
 * until it has been saved once.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Components;
using SydaVio.Helpers;
using SydaVio.Extensions;
using SydaVio.Interfaces;
using SydaVio.Main.Services;
using SydaVio.Components.Nature;
using SydaVio.Components.GDS;

namespace SydaVio.Entities.Constructions
{
    public class TrollTotem : ConstructionEntity
    {
        public override void Awake()
        {
            base.Awake();

            transform.LockPathByRadius(true, radius, 2f);
        }

        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);

            // Save writes alreadyLoaded = true, so after the first save later loads skip the
            // spawn, while loads before any save spawn it again.
            if (!storage.GetBool("alreadyLoaded", false)) {
                EntityFactory.CreateInWorld("SnowTrollTotemSkull", this.transform.position);
            }
        }

        public override void Save(SpaceStorage storage)
        {
            base.Save(storage);
            storage.SetBool("alreadyLoaded", true);
        }

        
    }
}
