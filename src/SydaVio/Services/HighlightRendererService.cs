/*
 * Flashes renderers for a limited time by driving the "_FlashValue" shader property from 0.5 down
 * to 0, optionally after a delay during which the renderer is hidden. Each entry sits at the same
 * index in five parallel lists that are always added to and removed from together. Update runs
 * every frame, counts the timers down and drops finished entries.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SydaVio.Services
{
    public class HighlightRendererService : BaseService
    {
        private List<Renderer> mRenderers = new List<Renderer>();
        private List<float> mMaxTimeouts = new List<float>();
        private List<float> mTimeouts = new List<float>();
        private List<float> mDelayTimeouts = new List<float>();
        private List<bool> mDefaultRendererStates = new List<bool>();

        public override bool NeedUpdate()
        {
            return true;
        }
		
		/// <summary>
		/// The flash starts at once: with timeout 2, the value is 0.5 at the start, 0.25 after one
		/// second and 0 after two.
		/// </summary>
		public void FlashRenderer(Renderer renderer, float timeout)
		{
			mRenderers.Add (renderer);
            mMaxTimeouts.Add(timeout);
            mTimeouts.Add(timeout);
            mDelayTimeouts.Add(0);
		    mDefaultRendererStates.Add(renderer.enabled);
		}

        /// <summary>
        /// Hides the renderer for delay seconds. Update then restores the enabled state recorded
        /// here and starts the countdown.
        /// </summary>
        public void DelayFlashRenderer(Renderer renderer, float timeout, float delay)
        {
            mRenderers.Add(renderer);
            mMaxTimeouts.Add(timeout);
            mTimeouts.Add(timeout);
            mDelayTimeouts.Add(delay);
            mDefaultRendererStates.Add(renderer.enabled);

            renderer.enabled = false;
        }

        public void SetFlashValue(Renderer renderer, float value)
        {
            for (int i = 0; i < renderer.materials.Length;i++)
            {
                if (renderer.materials[i].HasProperty("_FlashValue"))
                {
                    renderer.materials[i].SetFloat("_FlashValue", value);
                }
            }
        }

		public override void Update()
		{
		    base.Update();
            for (int i = 0; i < mRenderers.Count; i++)
            {
                // Delayed entries keep their full timeout, so they are not removed while they
                // wait.
                if (mDelayTimeouts[i] <= 0)
                {
                    mTimeouts[i] -= Time.deltaTime;
                    if (mTimeouts[i] < 0) mTimeouts[i] = 0;
                    SetFlashValue(mRenderers[i], 0.5f * mTimeouts[i] / mMaxTimeouts[i]);
                }
                else
                {
                    mDelayTimeouts[i] -= Time.deltaTime;
                    if (mDelayTimeouts[i] <= 0)
                    {
                        mRenderers[i].enabled = mDefaultRendererStates[i];
                    }
                }
            }
		    // At most one finished entry is removed per frame. The break also stops the loop after
		    // RemoveAt has shifted the indices.
		    for (int i = 0; i < mRenderers.Count; i++)
		    {
		        if (mTimeouts[i] <= 0)
		        {
		            mRenderers.RemoveAt(i);
                    mTimeouts.RemoveAt(i);
                    mMaxTimeouts.RemoveAt(i);
                    mDelayTimeouts.RemoveAt(i);
                    mDefaultRendererStates.RemoveAt(i);
		            break;
		        }
		    }
		}
		
		/// <summary>
		/// Restores every pending renderer's recorded enabled state and clears its flash before
		/// dropping all entries.
		/// </summary>
		public override void Destroy ()
		{
			base.Destroy ();
			for (int i=0; i<mRenderers.Count; i++)
			{
			    mRenderers[i].enabled = mDefaultRendererStates[i];
                SetFlashValue(mRenderers[i], 0);
			}
			mRenderers.Clear ();
            mTimeouts.Clear();
		    mMaxTimeouts.Clear();
            mDelayTimeouts.Clear();
		    mDefaultRendererStates.Clear();
		}
	}
}
