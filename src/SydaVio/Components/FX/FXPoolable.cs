/*
 * Runs a pooled visual effect and returns its object to the GameController pooler when it ends.
 * Awake caches the ParticleSystem and SmoothTrail components on this object and the Playground
 * particle components in its children. Run restarts all of them and can start a countdown. Update
 * counts the countdown down only while running and calls Stop when it runs out. Stop turns
 * emission off and starts a coroutine on GameController that releases the object after a delay.
 * OnFetch clears the countdown, and OnRelease clears the running flag.
 */
using System.Collections.Generic;

using UnityEngine;

using SydaVio.Core;
using PigeonCoopToolkit.Effects.Trails;

namespace SydaVio.Components.FX
{
	public class FXPoolable : MonoBehaviour 
	{
        bool isRunning;

        ParticleSystem[] _particleSystem;
		SmoothTrail[] trails;
		
		ParticlePlayground.PlaygroundParticlesC[] playgroundParticlesCs;
		
		/// <summary>
		/// A value of zero or below means no automatic stop, because Update only counts down
		/// positive values.
		/// </summary>
		float timeout = -1.0f;

		public void Awake()
		{
            _particleSystem = GetComponents<ParticleSystem>();
			trails = GetComponents<SmoothTrail> ();
			
			playgroundParticlesCs = GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>();
		}

        public void OnFetch() 
		{
			this.timeout = -1.0f;
		}

        public void Run(float timeout = -1.0f) 
		{
			this.timeout = timeout;
			if (_particleSystem != null)
			{
				for (int i = 0; i < this._particleSystem.Length; i++)
				{
					// Clear drops particles left from an earlier use, and the tiny Simulate step
					// with restart set resets each system before Play, so every fetch starts the
					// effect from its beginning.
					_particleSystem[i].Clear();
					_particleSystem[i].Simulate(0.0001f, true, true);
					_particleSystem[i].Play(true);
				}
			}
			if (trails != null) {
				for (int i = 0; i < this.trails.Length; i++)
				{
					trails[i].Emit = true;
				}
			}
			
			if (playgroundParticlesCs != null)
			{
				for (int i = 0; i < this.playgroundParticlesCs.Length; i++)
				{
					playgroundParticlesCs[i].emit = true;;
				}
			}
			
			this.isRunning = true;
        }

        public void OnRelease()
        {
            this.isRunning = false;
        }
		
		public void Update()
		{
			if(this.isRunning == false)
				return;
			
			// Example: Run(2) stops the effect after about 2 seconds of frames through Stop(5),
			// and the object is released 5 seconds after that.
			if(this.timeout > 0.0f)
			{
				this.timeout -= Time.deltaTime;
				if(this.timeout <= 0.0f)
				{
					Stop(5.0f);
				}
			}
		}
		
		private System.Collections.IEnumerator Release(float timeout = 5.0f) 
		{
            yield return new WaitForSeconds (timeout);

            GameController.instance.pooler.Release (this.gameObject);
        }
		
		public void Stop(float timer = 5.0f)
		{
			if (this._particleSystem != null)
			{
				for (int i = 0; i < this._particleSystem.Length; i++)
				{
					_particleSystem[i].Stop();
				}
			}
			if (trails != null) {
				for (int i = 0; i < this.trails.Length; i++)
				{
					trails[i].Emit = false;
				}
			}
			
			if (playgroundParticlesCs != null)
			{
				for (int i = 0; i < this.playgroundParticlesCs.Length; i++)
				{
					playgroundParticlesCs[i].emit = false;
				}
			}
			
			// The coroutine runs on GameController rather than on this object, and it releases the
			// object after timer seconds.
			GameController.instance.StartCoroutine(Release(timer));
			
			// Clearing the flag stops Update from counting down again while the release is
			// pending.
			this.isRunning = false;
		}

        public void SetTimeout() {
			
        }
    }
}
