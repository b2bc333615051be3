using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.IngameMenu
{
    // The loading screen that lives across scenes: shown while it loads a scene, then runs the callback set for it. A
    // world (the game scene) hides it when its loading tasks are done (GameController); another scene at once.
    public class Preloader : MonoBehaviour
    {
        public static Preloader instance;

        private Action m_LevelLoadedCallback;

        public void Awake()
        {
            instance = this;
            DontDestroyOnLoad(transform.root.gameObject);
            gameObject.SetActive(false);
        }

        public void SetLevelLoadedCallback(Action callback)
        {
            m_LevelLoadedCallback = callback;
        }

        // A newer load replaces a pending one: its callback waits for the newer scene.
        public void LoadScene(string name)
        {
            StopAllCoroutines();
            gameObject.SetActive(true);
            SceneManager.LoadScene(name);
            StartCoroutine(WaitLevelLoaded(name != "game"));
        }

        // A scene loaded by LoadScene is in place on the next frame.
        private IEnumerator WaitLevelLoaded(bool hide)
        {
            yield return null;
            Action callback = m_LevelLoadedCallback;
            m_LevelLoadedCallback = null;
            if (callback != null)
            {
                callback();
            }
            if (hide)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
