/*
 * Makes a scared entity flee from the stored target, within a time limit. The READY visit reports
 * an ENEMY_SCARED achievement event with the entity's tags, stops the mover and plays an optional
 * start animation. It then applies the scary run speed and type and picks a walkable point
 * scarySafeRadius away. The search tries away, then ±60°, then ±120°. RUNNING visits count time
 * until arrival or timeout.
 */
using Apex.WorldGeometry;
using SydaVio.Achievements;
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_RunawayFromScaryTarget : SydaVio.BTrees.BTNode
    {
        private IMover mover;
        private Animator animator;
        /// <summary>
        /// Seconds spent in RUNNING since the flee point was chosen; reset at the end of READY.
        /// </summary>
        private float time;

        public AI_RunawayFromScaryTarget(GameEntity entity) : base(entity, null)
        {
            mover = entity.GetComponent<IMover>();
            animator = entity.GetComponent<Animator>();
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

                    GameController.Service<AchievementService>().ProcessEvent("ENEMY_SCARED", entity.GetTags());

                    mover.Stop();

                    status = BTStatus.NODE_RUNNING;

                    // An empty or missing animation name skips the animation, so this config key
                    // is optional.
                    var animationName = GetConfigString("scaryStartAnimation");

                    if (!string.IsNullOrEmpty(animationName))
                    {
                        animator.CrossFadeIfExist(animationName);
                    }

                    mover.SetSpeed(GetConfigFloat("scaryRunSpeed"));
                    mover.SetMoveType(entity.config.GetFloat("scaryRunType"));

                    // Three passes of 60° give candidate directions straight away, ±60° and ±120°;
                    // the default flee radius is 10.
                    float radix = 60;

                    var grid = GridManager.instance.GetGrid(new Vector3(entity.cachedTransform.position.x, 50f, entity.cachedTransform.position.z));

                    var X = entity.cachedTransform.position - target.cachedTransform.position;
                    X.y = 0;
                    var forward = X;
                    var backward = X;

                    for (int i = 0; i < 180.0f / radix; i++)
                    {
                        var position = entity.cachedTransform.position + forward.normalized * GetConfigFloat("scarySafeRadius", 10f);

                        // Only an existing, walkable cell at the candidate's x and z is taken, and
                        // the first match becomes the single move target.
                        var cell = grid.GetCell(new Vector3(position.x, 50, position.z));
                        if (cell != null && cell.isWalkable(Apex.Common.AttributeMask.All))
                        {
                            mover.AddTarget(position, entity.config.GetFloat("arrivalDistance", 0.4f));
                            break;
                        }

                        position = entity.cachedTransform.position + backward.normalized * GetConfigFloat("scarySafeRadius", 10f);

                        cell = grid.GetCell(new Vector3(position.x, 50, position.z));
                        if (cell != null && cell.isWalkable(Apex.Common.AttributeMask.All))
                        {
                            mover.AddTarget(position, entity.config.GetFloat("arrivalDistance", 0.4f));
                            break;
                        }

                        forward = Quaternion.Euler(0, radix, 0) * forward;
                        backward = Quaternion.Euler(0, -radix, 0) * backward;
                    }

                    time = 0;
                    break;
                case BTStatus.NODE_RUNNING:

                    time += Time.deltaTime;

                    // The timeout (default 10) is checked before arrival. Reaching it fails the
                    // node, stops the mover and sleeps the parent with Sleep(5), whether or not
                    // the point was reached.
                    if (time >= GetConfigFloat("timeout", 10f))
                    {
                        mover.Stop();
                        status = BTStatus.NODE_FAILURE;
                        parent.Sleep(5);
                    }
                    else if(!mover.IsHaveTarget())
                    {
                        status = BTStatus.NODE_SUCCESS;
                        mover.Stop();
                    }

                    break;
            }
        }
    }
}
