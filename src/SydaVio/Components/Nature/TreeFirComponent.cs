/*
 * Handles the physical fall of a chopped tree. Lazy properties find the falling part through the
 * config key "rigidbodyTransform", along with its Rigidbody and Collider. Awake caches components,
 * gives a child named "Collider" a ProxyCollider that points at the entity, and records the part's
 * local pose. Death or a fragile force saves the pose again and pushes the part with an 800-unit
 * impulse along the source's forward direction. AfterFall switches the EnviromentStateComponent to
 * the configured after-fall state and puts the part back in its saved pose, and OnUnload restores
 * the pose too. OnLoad gives the tree a random even scale unless storage holds a different scale.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using SydaVio.Zentevel.WorldStream.Grid;


namespace SydaVio.Components.Nature
{
	public class TreeFirComponent : BaseComponent {
		Animator animator;
		EnviromentStateComponent natureComponent;
		
		private Rigidbody fallenTreeRigidbody = null;
		public Rigidbody FallenTreeRigidbody
		{
			get 
			{ 
				// The lookup repeats on each access while the result is null, for example when the
				// part has no Rigidbody.
				if(fallenTreeRigidbody == null)
				{
					fallenTreeRigidbody = FallenTreeTransform.GetComponent<Rigidbody>();
				}
				return fallenTreeRigidbody; 
			}
			set { fallenTreeRigidbody = value; }
		}
		
		private Transform fallenTreeTransform = null;
		public Transform FallenTreeTransform
		{
			get 
			{ 
				if(fallenTreeTransform == null)
				{
					// The transform name comes from the config key "rigidbodyTransform".
					fallenTreeTransform = gameObject.transform.FindTransformByName(Entity.config.GetString("rigidbodyTransform", ""));
				}
				return fallenTreeTransform; 
			}
			set { fallenTreeTransform = value; }
		}
		
		private Collider fallenTreeBoxCollider = null;
		public Collider FallenTreeBoxCollider
		{
			get 
			{ 
				if(fallenTreeBoxCollider == null)
				{
					fallenTreeBoxCollider = FallenTreeTransform.GetComponent<Collider>();
				}
				return fallenTreeBoxCollider; 
			}
			set { fallenTreeBoxCollider = value; }
		}

		private Vector3 localPositionCache = Vector3.zero;
		private Quaternion localRotationCache;
		
		private Collider colliderComponent;

		private string afterFallState;

		public override void Awake()
		{
			base.Awake();

			natureComponent = GetComponent<EnviromentStateComponent>();

			animator = GetComponent<Animator>();
			if(transform.FindChild("Collider") != null)
			{
				ProxyCollider proxy = transform.FindChild("Collider").gameObject.AddComponent<ProxyCollider>();
				proxy.parrentGameObject = Entity.gameObject;
			}

			afterFallState = Entity.config.GetString ("afterFallState");

			colliderComponent = GetComponent<Collider>();

			// The pose taken in Awake serves as a baseline, so RestoreTransform has a value even
			// if the tree never falls.
			SaveTransform();
		}

		public void OnDeathTreeFirComponent(GameEntity source)
		{
			GlobalEvents.Execute("TREE_CHOPPED");
			// The pose is saved before the push, so RestoreTransform can undo the fall later.
			SaveTransform();
			
			if(FallenTreeRigidbody != null && source != null)
			{
				if(FallenTreeRigidbody.gameObject.activeInHierarchy == true)
				{
					// The impulse is applied at the part's x and z but at the top of its collider
					// bounds, which tips it over. Example: a source facing +Z pushes the top along
					// +Z with a force of 800.
					FallenTreeRigidbody.AddForceAtPosition(
						source.gameObject.transform.forward * 800.0f,
						new Vector3(FallenTreeTransform.position.x, FallenTreeBoxCollider.bounds.max.y, FallenTreeTransform.position.z),
						ForceMode.Impulse
					);
				}
			}
		}
		
		public void SaveTransform()
		{
			if(FallenTreeTransform != null)
			{
				localPositionCache = FallenTreeTransform.localPosition;
				localRotationCache = FallenTreeTransform.localRotation;
			}
		}
		
		public void RestoreTransform()
		{
			if(FallenTreeTransform != null)
			{
				FallenTreeTransform.localPosition = localPositionCache;
				FallenTreeTransform.localRotation = localRotationCache;
			}
			
		}


		/// <summary>
		/// Changes the state first, which activates the new state's objects, then restores the
		/// part's pose. The TimerResult is completed in every case.
		/// </summary>
		public void AfterFall(TimerResult result)
		{
			if(natureComponent != null && !string.IsNullOrEmpty(afterFallState))
			{
				natureComponent.ChangeState(afterFallState);
				RestoreTransform();
			}
			result.Complete ();
		}

		public override void OnUnload ()
		{
			RestoreTransform();
			base.OnUnload();
		}
		
		public void OnFragileForce(GameEntity source)
		{
			SaveTransform();
			
			if(FallenTreeRigidbody != null)
			{
				// Unlike the death path, this push does not check whether the part is active or
				// whether source is null.
				FallenTreeRigidbody.AddForceAtPosition(
					source.gameObject.transform.forward * 800.0f,
					new Vector3(FallenTreeTransform.position.x, FallenTreeTransform.GetComponent<Collider>().bounds.max.y, FallenTreeTransform.position.z),
					ForceMode.Impulse
				);
			}
			
			if(colliderComponent != null)
			{
				// Turns off the root collider so it stops blocking after the tree is pushed over.
				colliderComponent.enabled = false;
			}
		}
		
		public void OnHit(GameEntity sourceEntity)
		{
			if(animator != null)
			{
				animator.CrossFadeIfExist("chop");
			}
		}

		public override void OnLoad(SpaceStorage storage)
		{
			//random scale
			float randomScale = Random.Range(Entity.config.GetFloat("random_scale_min", 2.4f), Entity.config.GetFloat("random_scale_max", 3.2f));
			Vector3 configScale = new Vector3(randomScale, randomScale, randomScale);
			// Example: a random value of 2.8 gives (2.8, 2.8, 2.8). A stored scale is used instead
			// when it is not exactly (1, 1, 1). The scale is set before base.OnLoad runs.
			transform.localScale = (storage.GetScale() == new Vector3(1.0f, 1.0f, 1.0f) ? configScale : storage.GetScale());


			base.OnLoad (storage);
		}
	}
}
