/*
 * Makes an effect follow a target transform and then fall away. StartСhasing moves the effect
 * under the main camera's parent, snaps it to the target and restarts its particle systems. Update
 * copies the target's position and rotation every frame until Stop is called. After Stop, Update
 * moves the effect down each frame, and once the timeout runs out it stops the live particles,
 * releases the object to the pooler and removes this component.
 */
using UnityEngine;

using SydaVio.Extensions;
using SydaVio.Services;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.FX
{
	public class FXСhasingEntity : MonoBehaviour {

		bool isStart = false;
		bool isEnd = false;
		Transform chasingTransform;
		Transform currentTransform;
		ParticleSystem[] particleSystems;
		
		float timeout = 0.0f;
		public void Awake()
		{
			this.isStart = false;
			this.isEnd = false;
			this.currentTransform = this.transform;
			
			this.particleSystems = this.GetComponents<ParticleSystem>();
		}
		
		public void StartСhasing(Transform obj)
		{
			currentTransform.parent = CameraEntity.mainCamera.transform.parent;
			
			this.isStart = true;
			this.isEnd = false;
			this.chasingTransform = obj;
			
			
			
			// The 3 seconds are counted only after Stop, because Update returns early while
			// chasing.
			timeout = 3.0f;
			
			this.currentTransform.position = this.chasingTransform.position;
			this.currentTransform.rotation = this.chasingTransform.rotation;
			
			foreach(ParticleSystem ps in this.particleSystems)
			{
				ps.Clear();
				ps.Simulate(0.0001f, true, true);
				ps.Play(true);
			}
		}
		
		public void Stop()
		{
			this.isEnd = true;
			chasingTransform = null;
		}
		
		public void Update()
		{
			if(this.isStart == false)
				return;
			
			if(this.isEnd == false)
			{
				this.currentTransform.position = this.chasingTransform.position;
				this.currentTransform.rotation = this.chasingTransform.rotation;
				
				return;
			}
			
			// Moves down 1 unit per frame, not scaled by deltaTime.
			this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y - 1.0f, this.transform.position.z); 
			
			timeout -= Time.deltaTime;
			if(timeout < 0.0f)
			{
				foreach(ParticleSystem ps in this.particleSystems)
				{
					if(ps.IsAlive() == true)
					{
						ps.Stop();
						
						// Stops any particle system that is still alive and steps it forward 0.01
						// seconds before the object is handed back to the pooler.
						ps.Simulate(0.01f, true);
					}
				}
				
				GameController.instance.pooler.Release(this.gameObject);
				// Only this component is destroyed, not the pooled object, so StartСhasing is no
				// longer available on that object.
				Destroy(this);
			}
		}
		
	}
}
