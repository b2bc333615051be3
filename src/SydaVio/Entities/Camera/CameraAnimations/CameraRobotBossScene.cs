/*
 * Shows a boss from a rising camera. The constructor finds the boss by the GUID in the section's
 * "target" and places the anchor 20 units from the boss toward the player. It then starts a
 * coroutine that pauses the game and sets effects, then after 5 seconds fades, unpauses and zeroes
 * timeout. Update raises the camera from 12 to at most 30 units above the anchor at 4 units per
 * second, aims at the boss, and calls FinishCallback once timeout is 0.
 */
using SydaVio.Main.Services;
using SydaVio.Services;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SydaVio.Entities.Player;
using SydaVio.Core;
using SydaVio.Helpers;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	public class CameraRobotBossScene : CameraCustomCutscene
	{
		public string bossId;
		public Vector3 target;
		public Transform lookTransform;
		public float timeout = 10f;
		private Vector3 shakeOffset;
		private float shakeTimeout = 2f;
		private float height = 12;

		public CameraRobotBossScene(XmlSectionAccessor sectionAccessor, object[] parameters) :
			base(sectionAccessor, parameters)
		{
			bossId = sectionAccessor.GetString("target", "");
			lookTransform = GameController.instance.streamController.GetObjectByGUID(bossId).transform;
			target = GameController.instance.playerEntity.cachedTransform.position;
			// MoveTowards stops at the player if the player is closer than 20 units.
			target = Vector3.MoveTowards(lookTransform.position, target, 20);
			CameraEntity.current.StartCoroutine(Animation(this));
		}

		public IEnumerator Animation(CameraRobotBossScene scene)
		{
			GameController.Pause(true);
			var hero = GameController.instance.playerEntity.GetCurrentCharacter();

			CameraEntity.current.GetComponent<Skybox>().enabled = false;
			CameraEntity.current.GetComponent<SunShafts>().enabled = false;
			CameraEntity.current.EnableCustomDOF(scene.lookTransform, 10f, 0.08f, 5f);

			yield return new WaitForSeconds(5f);

			GameController.Service<Fader>().BlinkFade(() =>
			{
				scene.timeout = 0;
				GameController.Pause(false);
			}, 1f);
		}

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			height += Time.deltaTime * 4;
			if (height > 30) height = 30;
			transform.position = target + Vector3.up * height;
			if (lookTransform != null)
			{
				transform.rotation = Quaternion.LookRotation(lookTransform.position - transform.position);
			}

			transform.position += shakeOffset;
			if (timeout <= 0)
			{
				FinishCallback();
			}

			return false;
		}
	}
}
