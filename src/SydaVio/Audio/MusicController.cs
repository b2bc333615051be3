using SydaVio.Core;
using SydaVio.Profile;
using UnityEngine;

namespace SydaVio.Audio
{
    // Fades the music: its volume factor moves to a target over a time, on top of the player's music volume. A loading
    // world fades it out (TaskVolumeFadeMusic); once the world has loaded it fades back in.
    public class MusicController : MonoBehaviour
    {
        public static MusicController inst;

        public float volume = 1f;

        private float m_From;
        private float m_Target = 1f;
        private float m_Duration;
        private float m_Time;
        private bool m_WorldLoaded;

        public void Awake()
        {
            inst = this;
        }

        /// <summary>
        /// The fade starts from the current volume. A duration of zero or less sets the target at
        /// once, and Update then leaves it because m_Duration is not positive.
        /// </summary>
        public void VolumeFade(float target, float duration)
        {
            m_From = volume;
            m_Target = target;
            m_Duration = duration;
            m_Time = 0f;
            if (duration <= 0f)
            {
                SetVolume(target);
            }
        }

        public void Update()
        {
            // This is true only on the first frame after the world has loaded, so the 4-second
            // fade-in starts once per load.
            if (GameController.isLoaded && !m_WorldLoaded)
            {
                VolumeFade(1f, 4f);
            }
            m_WorldLoaded = GameController.isLoaded;
            // Lerp clamps its fraction at 1, so the volume lands exactly on the target and the
            // fade stops. For example, fading 0 to 1 over 4 s gives 0.25 after 1 s.
            if (volume != m_Target && m_Duration > 0f)
            {
                m_Time += Time.deltaTime;
                SetVolume(Mathf.Lerp(m_From, m_Target, m_Time / m_Duration));
            }
        }

        private void SetVolume(float value)
        {
            volume = value;
            // The sound engine gets the fade factor times the player's setting, for example 0.5 *
            // 0.8 = 0.4.
            AkSoundEngine.SetRTPCValue("MusicVolume", volume * OptionsManager.MusicVolume);
        }
    }
}
