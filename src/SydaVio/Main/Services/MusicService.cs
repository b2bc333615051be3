/*
 * Sets the audio helper's Music switch and GameMode state, then returns both to the default game
 * music after a timeout.
 */
using SydaVio.Services;

namespace SydaVio.Main.Services
{
    class MusicService : BaseService
    {
        float m_StateTimeout = 0.0f;

        public MusicService()
        {
            
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        /// <summary>
        /// Example: StartState("battle") sets Battle mode and reverts to game/Normal after 8 s.
        /// Calling it again restarts the countdown, and a timeout of zero or less never reverts.
        /// </summary>
        public void StartState(string state, float timeout = 8.0f)
        {
            m_StateTimeout = timeout;
            AudioHelper.SetSwitch("Music", state);

            if (state == "battle")
            {
                AudioHelper.SetState("GameMode", "Battle");
            }
            else
            {
                AudioHelper.SetState("GameMode", "Normal");
            }
        }

        public override void Update()
        {
            if (m_StateTimeout > 0)
            {
                m_StateTimeout -= UnityEngine.Time.deltaTime;
                // Runs once, on the frame the countdown crosses zero.
                if (m_StateTimeout <= 0)
                {
                    AudioHelper.SetSwitch("Music", "game");
                    AudioHelper.SetState("GameMode", "Normal");
                }
            }
        }

        public override void OnServiceStart()
        {
            AudioHelper.SetState("GameMode", "Normal");
            AudioHelper.SetSwitch("Music", "game");
            AudioHelper.PostEvent("Play_Ambient");
        }
    }
}
