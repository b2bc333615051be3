/*
 * Holds the camera at a fixed pose given at construction. Start narrows the field of view to 28
 * and turns on custom depth of field, the skybox and sun shafts. Stop sets the field of view to 60
 * and turns the skybox and sun shafts off, rather than restoring their earlier state.
 */
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Main.Services;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	internal class CameraMechMakerAnimation : CameraPositionAnimation
	{
		private Vector3 position;
		private Quaternion rotation;

		public CameraMechMakerAnimation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			transform.position = position;
			transform.rotation = rotation;
			return false;
		}

		public override void Start()
		{
			base.Start();
			CameraEntity.current.EnableCustomDOF(10f, 0.08f, 20.93f);
			CameraEntity.current.GetComponent<UnityEngine.Camera>().fieldOfView = 28f;
			CameraEntity.current.GetComponent<Skybox>().enabled = true; ;
			CameraEntity.current.GetComponent<SunShafts>().enabled = true; ;
		}

		public override void Stop()
		{
			base.Stop();
			CameraEntity.current.GetComponent<UnityEngine.Camera>().fieldOfView = 60f;
			CameraEntity.current.GetComponent<Skybox>().enabled = false; ;
			CameraEntity.current.GetComponent<SunShafts>().enabled = false; ;
		}
	}
}
