/*
 * Draws the rage meter from the fraction carried by each "RAGE_CHANGED" global event. Every update
 * hides all six images and moves both sliders in proportion to the fraction. It then reveals one
 * set of images: the full bar, the overdrive set as reported by RageCollector, or the normal fill
 * with a slider that fades toward the ends.
 */
using SydaVio.Core;
using SydaVio.Components.Character;
using SydaVio.Services;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.InGame {
  public class UIRageBar : MonoBehaviourService  {
    private Image m_Fill, m_Slider, m_Full, m_Overdrive;
    private Image m_FillBack, m_SliderBack;

    public void Awake() {
      m_Slider = transform.FindChild("slider").GetComponent<Image>();
      m_Fill = transform.FindChild("fill").GetComponent<Image>(); 
      m_Full = transform.FindChild("full").GetComponent<Image>(); 
      m_SliderBack = transform.FindChild("slider-back").GetComponent<Image>();
      m_FillBack = transform.FindChild("fill-back").GetComponent<Image>(); 
      m_Overdrive = transform.FindChild("overdrive").GetComponent<Image>();

      // objects[0] is unboxed directly to float, so the event must carry a boxed float. The value
      // is used as the fraction of the bar from 0 to 1.
      GlobalEvents.AttachToEvent("RAGE_CHANGED", (eventName, objects) => {
          float percent = (float) objects[0];

          if(m_Fill != null) {
            m_Slider.canvasRenderer.SetAlpha(0f);
            m_SliderBack.canvasRenderer.SetAlpha(0f);

            m_Fill.canvasRenderer.SetAlpha(0f);
            m_Full.canvasRenderer.SetAlpha(0f);

            m_FillBack.canvasRenderer.SetAlpha(0f);
            m_Overdrive.canvasRenderer.SetAlpha(0f);

            Vector3 tempPos = m_Slider.rectTransform.anchoredPosition;
            // Linear placement. At 0.5 the slider sits at x = 31.6 + 153 = 184.6, and the back
            // slider at x = 43 + 158.5 = 201.5.
            tempPos.x = 31.6f + 306f * percent;
            m_Slider.rectTransform.anchoredPosition = tempPos;

            tempPos = m_SliderBack.rectTransform.anchoredPosition;
            tempPos.x = 43f + 317f * percent;
            m_SliderBack.rectTransform.anchoredPosition = tempPos;

            m_Fill.fillAmount = percent;
            m_FillBack.fillAmount = percent;

            // full bar
            if(percent >= 1f) {
              m_Full.canvasRenderer.SetAlpha(1f);
              m_Fill.canvasRenderer.SetAlpha(1f);
            } else {
              if(GameController.Service<RageCollector>().IsOverdrive()) {
                m_FillBack.canvasRenderer.SetAlpha(1f);
                m_SliderBack.canvasRenderer.SetAlpha(1f);
                m_Overdrive.canvasRenderer.SetAlpha(1f);
              } else {
                m_Fill.canvasRenderer.SetAlpha(1f);
                // The slider is fully opaque at the middle and fades toward the ends. At 0.5 the
                // alpha is 1, at 0.25 it is 0.5, and at 0 or 1 it is 0.
                m_Slider.canvasRenderer.SetAlpha(1f - Mathf.Abs(0.5f - percent) * 2);
              }
            }
          }
      });
    }

    /// <summary>
    /// Changes only the group's alpha, leaving interaction and raycasts unchanged.
    /// </summary>
    public void SetVisible(bool flag) {
      this.GetComponent<CanvasGroup>().alpha = flag ? 1 : 0;
    }
  }
}
