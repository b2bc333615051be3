/*
 * Stretches a child Projector from an owner transform toward a target point. StartRendering
 * parents it to the owner at zero size, and Update turns it flat toward TargetPosition, moves the
 * projector to the midpoint and scales it with the distance. A zero target, set by Awake and
 * StopRendering, means nothing is drawn.
 */
using UnityEngine;

namespace SydaVio.Components.ControlSystem.SpellHelpers
{
    public class StretchedGroundedLine : MonoBehaviour
    {
		private Projector projector;
		private Vector3 targetPosition;
		private bool wasStarted;
		private float step;
		private Transform mainTransform;
		
		public Projector Projector
		{
			get
			{
				return projector ?? (projector = GetComponentInChildren<Projector>());	
			}
		}
		
		public Vector3 TargetPosition
		{
			set
			{
				targetPosition = value;
			}
		}
        
		public void Awake()
		{
			wasStarted = false;
			targetPosition = new Vector3();
			projector = GetComponentInChildren<Projector>();
			step = 0.1f;
		}
		
		public void StartRendering(Transform mainTransform)
		{
			this.mainTransform = mainTransform;
			
			transform.parent = mainTransform;
			transform.position = mainTransform.position;
			transform.rotation = Quaternion.identity;
			
			projector.orthographicSize = 0;
			
			wasStarted = true;
		}
		
		public void StopRendering()
		{
			wasStarted = false;
			targetPosition = new Vector3();
			
			projector.orthographicSize = 0;
		}

		public void Update()
		{
			// A target exactly at the world origin also counts as unset.
			if (!wasStarted || targetPosition == new Vector3())
			{
				return;
			}
			
			var direction = (targetPosition - mainTransform.position);
			direction.y = 0;
			direction.Normalize();
			transform.rotation = Quaternion.LookRotation(direction);
			
			float distanceBetweenTargets = 
				Vector3.Distance(mainTransform.position, targetPosition);
			
			// Example: distance 10 gives an orthographic size of 1 and a local z of 5, the
			// midpoint along the flattened facing.
			float orthographicSize = distanceBetweenTargets * step;
			float localPositionZ = distanceBetweenTargets / 2;
						
			projector.transform.localPosition = 
			  new Vector3(
				  projector.transform.localPosition.x, 
				  projector.transform.localPosition.y, 
				  localPositionZ);
				  
			projector.orthographicSize = orthographicSize;
		}
    }
}
