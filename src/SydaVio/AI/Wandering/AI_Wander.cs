/*
 * A behaviour-tree leaf that makes the entity wander near its home. On entry it picks a random
 * point within `wanderRadius` of home and makes it the move target. Once the entity has no move
 * target, the leaf stops the mover and idles for a random time between `wanderIdleMin` and
 * `wanderIdleMax`, then succeeds. Home is the locator's "home" location when a CharacterLocator
 * exists. Otherwise it is the position the entity had on its first wander.
 */
using SydaVio.BTrees;
using SydaVio.Components.Character;
using UnityEngine;

namespace SydaVio.AI.Wandering
{
    public class AI_Wander : BTNode
    {
        private readonly CharacterLocator characterLocator;
        private Vector3 home;
        private bool hasHome;
        private bool isIdle;
        private float idleTimeout;

        public AI_Wander(GameEntity entity) : base(entity)
        {
            characterLocator = entity.GetComponent<CharacterLocator>();
        }

        public override void Visit()
        {
            switch (status)
            {
                case BTStatus.NODE_READY:
                {
                    // A uniform angle and a uniform distance place points more densely near home.
                    // For example, angle π/2 and distance 3 give home + (0, 0, 3).
                    float angle = Random.Range(0f, Mathf.PI * 2f);
                    float distance = Random.Range(0f, entity.config.GetFloat("wanderRadius", 5f));
                    Vector3 point = GetHome() + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * distance;

                    // Move type and speed go back to their defaults before the target is set, so
                    // wandering uses them whatever set them before.
                    entity.ResetMoveType();
                    entity.ResetSpeed();
                    entity.SetMoveTarget(point, 0.4f);
                    isIdle = false;
                    status = BTStatus.NODE_RUNNING;
                    break;
                }
                case BTStatus.NODE_RUNNING:
                    if (!isIdle)
                    {
                        // Reaching the target and losing it both show up as no move target, and
                        // either one starts the idle pause.
                        if (!entity.IsHaveMoveTarget())
                        {
                            entity.StopMover();
                            isIdle = true;
                            idleTimeout = Random.Range(entity.config.GetFloat("wanderIdleMin", 1f), entity.config.GetFloat("wanderIdleMax", 3f));
                        }
                    }
                    else
                    {
                        idleTimeout -= Time.deltaTime;
                        if (idleTimeout <= 0f)
                        {
                            status = BTStatus.NODE_SUCCESS;
                        }
                    }
                    break;
            }
        }

        public override void Stop()
        {
            // Stopping the node also stops the mover, so an interrupted wander leaves the entity
            // standing.
            entity.StopMover();
        }

        private Vector3 GetHome()
        {
            if (characterLocator != null)
            {
                return characterLocator.GetLocation("home");
            }

            if (!hasHome)
            {
                home = entity.transform.position;
                hasHome = true;
            }
            return home;
        }
    }
}
