/*
 * Behaviour node that walks the entity toward a waypoint supplied by the target's group AI while
 * the player is inside at least one attention zone. It needs "target" in the parent's storage,
 * non-empty tag and distance arrays, and a home location. A boolean per zone records whether the
 * player is outside it, and the node fails once the player is outside all of them. Any exception
 * during a visit turns into failure with a 10 s parent sleep.
 */
using System;
using System.Linq;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Main.AI.GroupAi;
using SydaVio.Main.AI.RootMotion;
using SydaVio.Main.Interfaces;
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.AI.DangerZone
{
	class AI_AttensionFollowing : AIRM_BaseMove
	{
		string[] tags;
		/// <summary>
		/// Attention radii paired by index with the tags. There must be at least as many distances
		/// as tags, or the loop below throws into the catch.
		/// </summary>
		float[] distances;
		private IMover mover;
        private CharacterLocator characterLocator;

        public AI_AttensionFollowing(GameEntity entity, string[] tags, float[] distances, bool isRunEnabled = true) : base(entity)
		{
			this.tags = tags;
			this.distances = distances;
			mover = entity.GetComponent<IMover>();
            characterLocator = entity.GetComponent<CharacterLocator>();
		}

		public override void Visit ()
		{
			try {
                if (!parent.storage.ContainsKey("target")) {
					status = BTStatus.NODE_FAILURE;
					parent.Sleep (5f);
					return;
				}
				var playerDevice = parent.storage ["target"] as GameEntity;
				if (playerDevice == null) {
					status = BTStatus.NODE_FAILURE;
					parent.Sleep (5f);
					return;
				}

				if (tags == null || tags.Length == 0 || distances == null || distances.Length == 0) {
					status = BTStatus.NODE_FAILURE;
					parent.Sleep (5f);
					return;
				}

                // Slot 0 is the home zone and slot i+1 is tags[i]. True means the player is beyond
                // that zone's radius.
                bool[] distList = new bool[tags.Length + 1];

                var maxAttentionDist = entity.config.GetFloat("home_place_attention_distance", 20f);

                var homePos = characterLocator.GetLocation("home");
                var dist = GameController.instance.playerEntity.GetEffectiveDistanceToVec(homePos);
                // Strictly greater, so a player exactly at the radius counts as inside. This
                // matches the `<=` check in the attention-zone sequence.
                if (dist > maxAttentionDist)
                {
                    distList[0] = true;
                }
                else
                {
                    distList[0] = false;
                }

                for (int i = 0; i < tags.Length + 0; i++)
                {
                    if (GameController.Service<WorldPlaceManager>().GetDistanceToPlayer(tags[i]) > distances[i])
                    {
                        distList[i + 1] = true;
                    }
                    else
                    {
                        distList[i + 1] = false;
                    }
                }

                // The node fails only when every zone reports the player outside. For example,
                // inside home but outside every tagged place still continues.
                if (distList.All(x => x == true)) {
					status = BTStatus.NODE_FAILURE;
					return;
				}


				if (status == BTStatus.NODE_READY) {
					var group = playerDevice.GetComponent<GroupAi>();
					GameObject[] goal = null;
					if (group != null) {
						// Asks the target's group for a route for this entity. With no group or an
						// empty route, the node fails.
						goal = group.GetWay (entity);
					}
					if (goal != null && goal.Length > 0) {
						status = BTStatus.NODE_RUNNING;
						// The mover is sent to the second route element, `goal[1]`, with the value
						// 1.
						mover.AddTarget (goal [1], 1f);
					} else {
						status = BTStatus.NODE_FAILURE;
					}
				} else if (status == BTStatus.NODE_RUNNING) {
					Running (playerDevice);
					// When the entity has no move target left, it stops and turns to face the
					// target.
					if (!entity.IsHaveMoveTarget()) {
						mover.SetRotateTarget(playerDevice.transform, 0);
						mover.Stop();
					}
				}
			} catch (Exception) {
				status = BTStatus.NODE_FAILURE;
				parent.Sleep (10f);
			}
		}
	}
}
