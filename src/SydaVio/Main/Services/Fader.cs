/*
 * Drives a full-screen black image, found by name at construction, by changing only its alpha
 * through a small state machine that Update advances each frame. BlinkFade goes dark over half the
 * given time, runs the callback for one frame, then clears over the other half. FadeTo moves from
 * the current alpha to a target. Both use the same timer fields, so starting one while another is
 * running replaces it.
 */
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Services;
using UnityEngine.UI;

namespace SydaVio.Main.Services
{
    public class Fader : BaseService
    {
        public delegate void FaderCallbackDelegate();

        enum eState
        {
            STOPPED,
            FADE_IN,
            CALLBACK,
            FADE_OUT,
            FADE_CUSTOM
        }

        Image m_Image;
        FaderCallbackDelegate m_Callback;
        float m_TimeToFade;
        float m_TimeToFadeMax;
        float m_TimeToUnfade;
        float m_TimeToUnfadeMax;
        float m_TargetCustomValue;
        float m_OriginalCustomValue;

        eState m_State;

        /// <summary>
        /// The scene must contain an object named uiFader with an Image component when the service
        /// is constructed.
        /// </summary>
        public Fader()
        {
            m_Image = GameObject.Find("uiFader").GetComponent<Image>();
            SetAlpha(0.0f);
        }

        public void SetAlpha(float alpha)
        {
            m_Image.color = new Color(0.0f, 0.0f, 0.0f, alpha);
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();
        }

        /// <summary>
        /// Example with time 1.0: 0.5 s to full black, then the callback, then 0.5 s back to clear.
        /// The callback must not be null, because Update invokes it directly.
        /// </summary>
        public void BlinkFade(FaderCallbackDelegate callback, float time = 1.0f)
        {
            m_TimeToFade = time / 2.0f;
            m_TimeToUnfade = time / 2.0f;
            m_TimeToFadeMax = m_TimeToFade;
            m_TimeToUnfadeMax = m_TimeToUnfade;
            m_Callback = callback;
            m_State = eState.FADE_IN;
        }

        public override void Update()
        {
            if (m_State == eState.FADE_IN)
            {
                m_TimeToFade -= Time.deltaTime;
                // Alpha rises as the timer falls: with a 0.5 s maximum and 0.25 s left, alpha is 1
                // - 0.5 = 0.5.
                float alpha = 1.0f - Mathf.Clamp01(m_TimeToFade / m_TimeToFadeMax);
                SetAlpha(alpha);
                if (m_TimeToFade <= 0)
                {
                    m_State = eState.CALLBACK;
                }
            }
            else if (m_State == eState.CALLBACK)
            {
                m_Callback.Invoke();
                m_State = eState.FADE_OUT;
            }
            else if (m_State == eState.FADE_OUT)
            {
                m_TimeToUnfade -= Time.deltaTime;
                float alpha = Mathf.Clamp01(m_TimeToUnfade / m_TimeToUnfadeMax);
                SetAlpha(alpha);
                if (m_TimeToUnfade < 0)
                {
                    m_State = eState.STOPPED;
                }
            }

            // A separate if rather than part of the chain above, so custom fades are handled apart
            // from the blink states.
            if (m_State == eState.FADE_CUSTOM)
            {
                m_TimeToFade -= Time.deltaTime;
                if (m_TimeToFade < 0)
                {
                    SetAlpha(m_TargetCustomValue);
                    m_State = eState.STOPPED;
                }
                else
                {
                    SetAlpha(Mathf.Lerp(m_OriginalCustomValue, m_TargetCustomValue, Mathf.Clamp01(1.0f - (m_TimeToFade / m_TimeToFadeMax))));
                }
            }

            base.Update();
        }

        /// <summary>
        /// Example: fading from alpha 0 to 0.6 over 2 s, after 0.5 s the lerp factor is 1 - 1.5/2 =
        /// 0.25, giving alpha 0.15. When the timer expires, the exact target is set.
        /// </summary>
        public void FadeTo(float p, float timeout = 1.0f)
        {
            m_TimeToFade = timeout;
            m_TimeToFadeMax = timeout;
            m_OriginalCustomValue = m_Image.color.a;
            m_TargetCustomValue = p;
            m_State = eState.FADE_CUSTOM;
        }

        public float GetCurrentAlpha()
        {
            return m_Image.color.a;
        }
    }
}
