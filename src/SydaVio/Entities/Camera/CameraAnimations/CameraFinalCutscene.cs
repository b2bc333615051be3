/*
 * Plays the closing cutscene in two halves that share fields. The constructor fixes the camera
 * anchor and the look object, then starts the Animation coroutine on the camera entity. The camera
 * system calls Update each frame to place the camera 6 units above the anchor, aim it and add
 * shake. The coroutine runs the teleport, world events, a fade, an optional outro movie and the
 * titles window, pausing the game around the last two. It raises shakeTimeout to freeze the shake
 * and sets timeout to 0 to end the scene, after which Update calls FinishCallback.
 */
using System;
using System.Collections;
using InControl;
using SydaVio.Achievements;
using SydaVio.Components.Nature;
using SydaVio.Entities.Player;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;
using SydaVio.UI.UISystem;
using SydaVio.UI.UISystem.StoryWindow;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Helpers;
using SydaVio.Core;
using SydaVio.Services;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	public class CameraFinalCutscene : CameraCustomCutscene
	{
		public Vector3 target;
		public Transform lookTransform;
		public Vector3 lookPosition;
		public float timeout = 10f;
		public float maxTimeout = 10f;
		/// <summary>
		/// Random jitter added to the camera position each frame; it is re-rolled whenever
		/// shakeTimeout drops below zero.
		/// </summary>
		private Vector3 shakeOffset;
		private float shakeTimeout = 2f;

		public CameraFinalCutscene(XmlSectionAccessor sectionAccessor, object[] parameters) : base(sectionAccessor, parameters)
		{
			target = GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("119_final_camera");
			lookTransform = GameController.instance.streamController.GetObjectByGUID("Q119_the_dave_3").transform;
			// Snapshot used as the aim point once lookTransform is destroyed or sits at height 40
			// or below.
			lookPosition = lookTransform.position;
			// The coroutine runs on the camera entity alongside Update, so the constructor returns
			// at once.
			CameraEntity.current.StartCoroutine(Animation(this));
		}

		public IEnumerator Animation(CameraFinalCutscene scene)
		{
			GameController.Service<AchievementService>().ProcessEvent("QUEST_COMPLETED", "119_welcome_to_the_void_8");
			GameController.instance.playerEntity.Teleport(GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("119_final_player_place"));
			var hero = GameController.instance.playerEntity.GetCurrentCharacter();
			CameraEntity.current.GetComponent<Skybox>().enabled = false;
			CameraEntity.current.GetComponent<SunShafts>().enabled = false;
			CameraEntity.current.EnableCustomDOF(scene.lookTransform, 10f, 0.08f, 5f);
			scene.lookTransform.gameObject.SendMessage("SendDaveDeath", SendMessageOptions.DontRequireReceiver);

			yield return new WaitForSeconds(2f);

			var monumentGO = GameController.instance.streamController.GetObjectByGUID("Q119_the_monolith");

			var state = monumentGO.GetComponent<EnviromentStateComponent>();
			if (state != null)
			{
				state.OnStateEvent("OnForceOpen");
			}

			AudioHelper.PostEvent("Play_MonumentDesctruct");

			yield return new WaitForSeconds(4f);

			var fade = false;
			// The callback only sets a flag, and the loop below yields frame by frame until it
			// fires, so the outro appears only after the blink.
			GameController.Service<Fader>().BlinkFade(() => { fade = true; }, 1.0f);
			while (!fade)
				yield return null;

			var outroScene =
				UnityEngine.Object.Instantiate(Resources.Load("Outro/ui-outro-scene")) as GameObject;
			outroScene.GetComponent<RectTransform>()
					  .SetParent(GameObject.Find("MapCanvas").GetComponent<RectTransform>());
			outroScene.transform.localPosition = Vector3.zero;


			var rawImage = outroScene.GetComponentInChildren<RawImage>();

			// The cast yields null when the image holds no movie; the outro object is then
			// destroyed at once and the titles follow.
			var movieTexture = rawImage.texture as MovieTexture;
			// Pushes the next shake re-roll about 10000 seconds away, so Update keeps adding the
			// last offset unchanged while the outro and titles run.
			scene.shakeTimeout = 10000f;
			GameController.Pause(true);

			if (movieTexture != null)
			{
				AkSoundEngine.StopAll();
				AudioHelper.PostEvent("Play_Outro");
				movieTexture.Play();
				yield return null;
				while (movieTexture.isPlaying)
					yield return null;
				AudioHelper.PostEvent("Stop_Outro");
				AudioHelper.PostEvent("Play_Music");
				UnityEngine.Object.Destroy(outroScene);
			}
			else
			{
				UnityEngine.Object.Destroy(outroScene);
			}


			var uiTitles = UnityEngine.Object.Instantiate(Resources.Load("Outro/ui-titles")) as GameObject;
			uiTitles.GetComponent<RectTransform>()
					.SetParent(GameObject.Find("MapCanvas").GetComponent<RectTransform>());
			uiTitles.transform.localPosition = Vector3.zero;

			//Setup window size
			var rt = uiTitles.GetComponent<RectTransform>();
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.sizeDelta = Vector2.zero;

			var window = uiTitles.gameObject.AddComponent<UIMenuTitles>();
			window.SetActive(true);


			// Waits until the titles window turns itself off, and the game stays paused until
			// then.
			while (window.isActiveAndEnabled)
			{
				yield return null;
			}

			UnityEngine.Object.Destroy(uiTitles);
			GameController.Pause(false);
			GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("Q119_SPEAK_WITH_VOID_FINAL");
			// A timeout of 0 makes the next Update call FinishCallback.
			scene.timeout = 0;
		}

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			transform.position = target + Vector3.up * 6f;
			if (lookTransform != null && lookTransform.position.y > 40)
			{
				transform.rotation = Quaternion.LookRotation(lookTransform.position - transform.position);
			}
			else
			{
				transform.rotation = Quaternion.LookRotation(lookPosition - transform.position);
			}

			shakeTimeout -= Time.deltaTime;
			// After the first 2 seconds the offset is re-rolled every 0.01 to 0.05 s with a length
			// of 0.1 to 0.5, for example 0.3 units in a random direction.
			if (shakeTimeout < 0)
			{
				shakeTimeout = UnityEngine.Random.Range(0.01f, 0.05f);
				shakeOffset = UnityEngine.Random.insideUnitSphere * UnityEngine.Random.Range(0.1f, 0.5f);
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
