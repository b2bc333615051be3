/*
 * Route building resets the request flag and, with pathfinding on, queues a path request from the
 * entity to the target's previous position. ConsumePathResult receives the result, rebuilds the
 * base route and inserts the path's inner points ahead of the waypoints already there. While the
 * entity moves, Step asks for a new path when the 0.1 s timer has run out and the target reports a
 * change. A failed path, or one that ends on the base while the lock is on, marks the request bad
 * and stops the mover.
 */
using Apex.PathFinding;
using Apex.Services;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Components.Avoiding
{
    // The mover of heroes and of enemies without root motion: with pathfinding on, it follows the path the path service
    // lays to its target, and lays it again when the target moves away; a target on the player's base fails unless
    // isLockBase is off.
    public class CharacterMover : Mover, INeedPath
    {
        private const float updateTimeoutConstant = 0.1f;

        public bool isLockBase = true;

        private bool goodRequest = true;

        private float updateTimeout;

        protected override void BuildRoute()
        {
            base.BuildRoute();
            goodRequest = true;
            if (isPathfindingEnabled)
            {
                RequestPath();
            }
        }

        private void RequestPath()
        {
            // Resetting the timer here allows at most one new request per 0.1 s of steps.
            updateTimeout = updateTimeoutConstant;
            GameServices.pathService.QueueRequest(new BasicPathRequest
            {
                from = Entity.cachedTransform.position,
                to = currentTarget.GetPriviousPosition(),
                requester = this
            });
        }

        public void ConsumePathResult(PathResult result)
        {
            // Results meant for another requester, or that arrive after the target is cleared, are
            // ignored.
            if (currentTarget == null || result.originalRequest.requester != this)
            {
                return;
            }
            PlayerBaseService playerBase = isLockBase && GameController.instance != null ? GameController.Service<PlayerBaseService>() : null;
            if (result.status != PathingStatus.Complete || (playerBase != null && playerBase.IsPositionOnBase(result.originalRequest.to)))
            {
                goodRequest = false;
                Stop();
                return;
            }
            goodRequest = true;
            base.BuildRoute();
            // The first and last path points are skipped. A 4-point path inserts its points 1 and
            // 2 at indices 0 and 1.
            for (int i = 1; i < result.path.count - 1; i++)
            {
                waypoints.Insert(i - 1, result.path[i].position);
            }
        }

        public override bool IsGoodRequest()
        {
            return goodRequest;
        }

        protected override void Step(float dt)
        {
            if (currentTarget != null && isPathfindingEnabled)
            {
                updateTimeout -= dt;
                // With no change in the target, no new path is requested even after the timer has
                // run out.
                if (updateTimeout <= 0f && currentTarget.HasChanged())
                {
                    RequestPath();
                }
            }
            base.Step(dt);
        }
    }
}
