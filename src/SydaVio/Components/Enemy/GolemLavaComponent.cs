/*
 * Toggles the child object named by the "hidepart" config key: shown on load and on respawn, and
 * hidden by HidePart.
 */
using SydaVio.Extensions;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Components.Enemy
{
    public class GolemLavaComponent : BaseComponent
    {
        public override void Awake()
        {
            base.Awake();
        }

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);

			this.ShowPart();	
        }

		public void HidePart()
		{
           	// AdvancedFind's result is used directly, so the configured name must resolve to a
           	// transform.
           	base.transform.AdvancedFind(Entity.config.GetString("hidepart", "")).gameObject.SetActive(false);
		}

		public void ShowPart()
		{
           	base.transform.AdvancedFind(Entity.config.GetString("hidepart", "")).gameObject.SetActive(true);
		}

		public void OnRespawnComplete()
		{
			this.ShowPart();
		}
    }
}
