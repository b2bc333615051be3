/*
 * A loader task that does no work and reports completion on its first Tick by returning 100, the
 * value the other loader tasks return when finished.
 */
using UnityEngine;
using SydaVio.Components.Character;
using SydaVio.Entities.Camera;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Components;
using SydaVio.Services;
using SydaVio.UI.UISystem;
using SydaVio.Entities;
using SydaVio.UI.UISystem.HeroWindow;

namespace SydaVio.Core.LoaderTasks
{
	public class TaskLoadBase : BaseLoaderTask
	{

		
		public override int Tick ()
		{
			


            return 100;
		}

    }
}
