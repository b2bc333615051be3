/*
 * Walks the entity to a world place named by the "tag" config key, lifting the place's 2D
 * coordinates to ground height. It succeeds once within the "distance" config value.
 */
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Main.Interfaces;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_MoveToTagPlace : BTNode
    {
        private IMover mover;

        public AI_MoveToTagPlace(GameEntity entity) : base(entity)
        {
            mover = entity.GetComponent<IMover>();
        }

        public override bool RequestInterrupt()
        {
            // The Vector2's y is used as world z, with the height taken from worldFacade at that
            // point.
            Vector2 pos = GameController.Service<WorldPlaceManager>().GetWorldPlace(GetConfigString("tag"));
            var worldPos = new Vector3(pos.x, GameController.instance.worldFacade.GetHeight(pos.x, pos.y), pos.y);
            // Asks to run only when farther than "distance"; when already close, it calls Sleep(1)
            // and declines.
            bool interrupt = entity.GetEffectiveDistanceToVec(worldPos) > GetConfigFloat("distance");
            if (!interrupt)
            {
                Sleep(1);
            }
            return interrupt;
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        public override void Visit()
        {
            Vector2 pos = GameController.Service<WorldPlaceManager>().GetWorldPlace(GetConfigString("tag"));
            var worldPos = new Vector3(pos.x, GameController.instance.worldFacade.GetHeight(pos.x, pos.y), pos.y);

            switch (status)
            {
                case BTStatus.NODE_READY:
                {
                    // The mover target is set only here, with a 0.4 stopping range; later visits
                    // recompute the place only for the distance check.
                    mover.AddTarget(worldPos, 0.4f);
                    status = BTStatus.NODE_RUNNING;
                    break;
                }
                case BTStatus.NODE_RUNNING:
                {
                    // Fails when the mover has no target left and does not report a good request;
                    // this is checked before the distance test.
                    if (!mover.IsHaveTarget() && !mover.IsGoodRequest())
                    {
                        status = BTStatus.NODE_FAILURE;
                    }
                    else if (entity.GetEffectiveDistanceToVec(worldPos) <= GetConfigFloat("distance"))
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
                }
            }
        }
    }
}
