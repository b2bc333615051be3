using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.IngameMenu
{
    // The loading screen that lives across scenes: loads a scene, then runs the callback set for it.
    public class Preloader : MonoBehaviour
    {
        public static Preloader instance;

        private Action m_LevelLoadedCallback;

        public void Awake()
        {
            instance = this;
            DontDestroyOnLoad(transform.root.gameObject);
        }

        public void SetLevelLoadedCallback(Action callback)
        {
            m_LevelLoadedCallback = callback;
        }

        // A newer load replaces a pending one: its callback waits for the newer scene.
        public void LoadScene(string name)
        {
            StopAllCoroutines();
            SceneManager.LoadScene(name);
            StartCoroutine(WaitLevelLoaded());
        }

        // A scene loaded by LoadScene is in place on the next frame.
        private IEnumerator WaitLevelLoaded()
        {
            yield return null;
            Action callback = m_LevelLoadedCallback;
            m_LevelLoadedCallback = null;
            if (callback != null)
            {
                callback();
            }
        }
    }
}
