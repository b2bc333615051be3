/*
 * A construction that reads its craft category in Awake and then resets itself. Through its
 * explicit IInteractable implementation it always reports as not interactable, though it still
 * supplies a configured label.
 */
using SydaVio.Components;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Interfaces;
using SydaVio.Services;
using SydaVio.UI.UISystem.CampWindow;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Entities.Constructions
{
    public class CraftBuildingEntity : ConstructionEntity, IInteractable
    {
        string craftCategory;

        public override void Awake()
        {
            base.Awake();
            craftCategory = config.GetString("craftCategory", "");
            OnReset();
        }

        public override void OnInteract()
        {
            // Adds nothing beyond the base interaction.
            base.OnInteract();
        }

        bool IInteractable.IsInteractable()
        {
            return false;
        }

        string IInteractable.GetInteractLabel()
        {
            return config.GetString("interactLabel", "");
        }
    }

}
