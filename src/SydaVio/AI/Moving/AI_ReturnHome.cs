/*
 * Walks the entity back to its "home" location while the parent's storage holds a true
 * "return-home" flag. The flag both lets this node ask to interrupt the running branch and gates
 * every visit. Success or Stop sets it back to false, so the trip happens once per raised flag.
 * The constructor caches Mover, WeaponManager and CharacterLocator, and the READY step requires
 * all three.
 */
using System;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_ReturnHome : BTNode
    {
        private Mover mover;
        private WeaponManager weaponManager;
        private CharacterLocator characterLocator;

        public AI_ReturnHome(GameEntity entity, BTNode[] childNodes) : base(entity, childNodes)
        {
            mover = entity.GetComponent<Mover>();
            weaponManager = entity.GetComponent<WeaponManager>();
            characterLocator = entity.GetComponent<CharacterLocator>();
        }

        public AI_ReturnHome(GameEntity entity) : this(entity, null)
        {
        }

        /// <summary>
        /// The flag is read through ToString and bool.Parse, so it may be stored as a bool or as
        /// text such as "true".
        /// </summary>
        public override bool RequestInterrupt()
        {
            return parent.storage.ContainsKey("return-home") && bool.Parse(parent.storage["return-home"].ToString());
        }

        /// <summary>
        /// Once started, this node refuses interruption by other nodes.
        /// </summary>
        public override bool CanInterrupt()
        {
            return false;
        }

        public override void Visit()
        {
            if (!parent.storage.ContainsKey("return-home"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            if (!bool.Parse(parent.storage["return-home"].ToString()))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:

                    // Missing components throw instead of failing the node, because the move
                    // cannot be set up without them.
                    if (characterLocator == null)
                    {
                        throw new Exception("Character locator is null!");
                    }

                    if (mover == null)
                    {
                        throw new Exception("Mover is null!");
                    }

                    var target = characterLocator.GetLocation("home");

                    if (weaponManager == null)
                    {
                        throw new Exception("Current weaponmanager is null!");
                    }

                    if (weaponManager.GetCurrent() == null)
                    {
                        throw new Exception("Current weapon is null!");
                    }

                    status = BTStatus.NODE_RUNNING;
                    mover.ResetMoveType();
                    mover.ResetSpeed();
                    // The current weapon's attack distance serves as the arrival distance at home.
                    mover.AddTarget(target, weaponManager.GetCurrent().GetAttackDistance(0));

                    // Enemy relationships are cleared once, when the trip starts, not on arrival.
                    entity.GetComponent<RelationshipComponent>().ClearByType("enemy");

                    break;
                case BTStatus.NODE_RUNNING:

                    // Arrival means the mover has no target left; the flag is reset so
                    // RequestInterrupt stops asking.
                    if (!mover.IsHaveTarget())
                    {
                        mover.Stop();
                        parent.storage["return-home"] = false;
                        status = BTStatus.NODE_SUCCESS;
                    }

                    break;
            }
        }

        /// <summary>
        /// A stop from outside fails the node, halts the mover and clears the flag, so the trip
        /// does not resume.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            status = BTStatus.NODE_FAILURE;
            mover.Stop();
            parent.storage["return-home"] = false;
        }
    }
}
