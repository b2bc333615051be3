/*
 * Makes the entity retreat from the stored target to a walkable point and then face it. On the
 * READY visit it switches the mover to the configured run type and speed and searches for a
 * retreat point. It tries the direction straight away from the target first, then directions
 * rotated in 60-degree steps to each side. The retreat distance comes from config, with the
 * current weapon's attack distance as the fallback. Later visits wait for the mover to arrive, and
 * Stop restores the default move type and speed.
 */
using Apex.WorldGeometry;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_RunawayByHP : SydaVio.BTrees.BTNode
    {
        private Mover mover;
        private WeaponManager weaponManager;
        public AI_RunawayByHP(GameEntity entity) : base(entity, null)
        {
            mover = entity.GetComponent<Mover>();
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void Visit()
        {
            if (!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            var target = parent.storage["target"] as GameEntity;

            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:

                    status = BTStatus.NODE_RUNNING;

                    mover.ResetMoveType();
                    mover.ResetSpeed();

                    mover.SetMoveType(GetConfigFloat("moveRunType"));
                    mover.SetSpeed(GetConfigFloat("moveRunSpeed"));

                    // Step angle of the search: the loop runs 180/60 = 3 times and tests away,
                    // ±60° and ±120°; the first pass checks the same direction twice because both
                    // probe vectors start equal.
                    float radix = 60;

                    var grid =
                        GridManager.instance.GetGrid(
                            new Vector3(entity.cachedTransform.position.x, 50f, entity.cachedTransform.position.z));


                    // Flattened vector from target to entity, i.e. the direction away from the
                    // target on the ground plane.
                    var X = entity.cachedTransform.position - target.cachedTransform.position;
                    X.y = 0;
                    var forward = X;
                    var backward = X;

                    for (int i = 0; i < 180.0f / radix; i++)
                    {
                        var position = entity.cachedTransform.position + forward.normalized *
                            GetConfigFloat("retreat_distance", weaponManager.GetCurrent().GetAttackDistance(0));


                        // Candidates are looked up in the grid at a fixed height of 50 with their
                        // own x and z; only an existing, walkable cell is accepted, and the first
                        // one ends the search.
                        var cell = grid.GetCell(new Vector3(position.x, 50, position.z));
                        if (cell != null && cell.isWalkable(Apex.Common.AttributeMask.All))
                        {
                            mover.AddTarget(position, entity.config.GetFloat("arrivalDistance", 0.4f));
                            break;
                        }

                        position = entity.cachedTransform.position + backward.normalized *
                                   GetConfigFloat("retreat_distance", weaponManager.GetCurrent().GetAttackDistance(0));

                        cell = grid.GetCell(new Vector3(position.x, 50, position.z));
                        if (cell != null && cell.isWalkable(Apex.Common.AttributeMask.All))
                        {
                            mover.AddTarget(position, entity.config.GetFloat("arrivalDistance", 0.4f));
                            break;
                        }
                        
                        // The two probes rotate in opposite directions about the vertical axis; if
                        // all three passes fail, no move target is added.
                        forward = Quaternion.Euler(0, radix, 0) * forward;
                        backward = Quaternion.Euler(0, -radix, 0) * backward;
                    }

                    break;

                case BTStatus.NODE_RUNNING:

                    // Once the mover has no target, the retreat ends with the entity facing the
                    // target.
                    if (!mover.IsHaveTarget())
                    {
                        mover.SetRotateTarget(target.transform, 0);
                        mover.Stop();
                        status = BTStatus.NODE_SUCCESS;
                    }

                    break;
            }
        }

        /// <summary>
        /// Restores the default move type and speed that READY replaced with the run values.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            mover.ResetMoveType();
            mover.ResetSpeed();
        }
    }
}
