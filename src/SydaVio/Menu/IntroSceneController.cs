/*
 * Plays the intro movie with its audio event. A click after the first second stops the movie. Once
 * the movie is no longer playing, the foreground fades to black over foregroundTimeout seconds.
 * Then the music switches to loading and the game scene loads. When the game scene is ready, a
 * GameController loads the profile's first configured world, registered under uuid "0".
 */
using 
UnityEngine;
using SydaVio.Profile;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Helpers;

namespace SydaVio.Menu{
	public class IntroSceneController:MonoBehaviour{
		/// <summary>
		/// Seconds left in the fade that starts after the movie ends; it counts down each frame.
		/// </summary>
		float foregroundTimeout = 1;
		MovieTexture texture;
		Image foregroundTexture;
		private float playingTime;

		public void Awake(){

			texture = GameObject.Find("Player").GetComponent<RawImage>().texture as MovieTexture;
			foregroundTexture = GameObject.Find("foreground").GetComponent<Image>();
		}

		public void Start(){
			if(texture != null){
				AkSoundEngine.StopAll();
				AudioHelper.PostEvent("Play_Intro");
				texture.Play();
			}
		}

		public void Update(){
		    playingTime += Time.deltaTime;

			// Clicks during the first second are ignored, so a click carried over from the menu
			// does not skip the intro.
			if(playingTime > 1 && Input.GetMouseButtonDown(0)){
				texture.Stop();
			}

		    // Without a movie texture the intro is skipped straight to loading.
		    if (texture == null){
                OnPlayComplete();
		    }else {
                if (texture.isPlaying == false)
                {
                    if (foregroundTimeout > 0){
                        foregroundTimeout -= Time.deltaTime;
                        // Alpha rises as the timeout falls; with 0.25 s left, alpha is 0.75.
                        foregroundTexture.color = new Color(0, 0, 0, (1 - foregroundTimeout));
                    }else{
                        foregroundTexture.color = Color.black;
                        OnPlayComplete();
                    }
                }
            }
		}

		public void OnPlayComplete(){
			AudioHelper.PostEvent("Stop_Intro");
			AudioHelper.PostEvent("Play_Music");
		    // This runs after the game scene loads. The "0" uuid is the one the menu's Play button
		    // looks for when it decides whether to resume a game.
		    Assets.Scripts.IngameMenu.Preloader.instance.SetLevelLoadedCallback(() =>{
                GameObject gameObject = new GameObject("GameController");
                var controller = gameObject.AddComponent<GameController>();
                
                var profile = UserProfileManager.instance.GetCurrentProfile();
                var newWorld = profile.GetWorldManager().RegisterWorld(
                    profile.GetWorldManager().GetFirstWorldPath(), "0");
                controller.LoadWorld(profile, newWorld);
		    });
            AudioHelper.SetSwitch("Music", "loading");
            Assets.Scripts.IngameMenu.Preloader.instance.LoadScene("game");
        }
	}
}
