using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	// Base of the scripted cutscenes that cutscenes.xml names by "animationClass"; CutSceneService creates them with
	// the cutscene's section and the parameters given to Show.
	public class CameraCustomCutscene : CameraPositionAnimation
	{
		private bool finished;

		/// <summary>
		/// The base keeps neither argument. Subclasses read what they need from them.
		/// </summary>
		public CameraCustomCutscene(XmlSectionAccessor sectionAccessor, object[] parameters)
		{
		}

		// A cutscene without its own script shows nothing and ends at once.
		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			transform.position = needPosition;
			transform.rotation = needRotation;
			FinishCallback();
			return false;
		}

		// Ends the cutscene once: CutSceneService unlocks the player, drops the "cutscene" input frame, hides its panel
		// and returns the camera to its target.
		public void FinishCallback()
		{
			// Later calls, such as from every further Update, return here, so the service is told
			// only once.
			if (finished)
			{
				return;
			}
			finished = true;
			GameController.Service<CutSceneService>().OnFinishCallback();
		}
	}
}
