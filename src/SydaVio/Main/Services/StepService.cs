/*
 * Turns a footstep event into a ground decal using per-entity config: step_texture, step_timeout
 * (default 4) and step_scale (default 1).
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Services;

namespace SydaVio.Main.Services
{
    public class StepService: BaseService
    {
        public void OnFootStep(GameEntity entity, Vector3 position, string param)
        {
            string stepTexture = entity.config.GetString("step_texture", "");
            float stepTimeout = entity.config.GetFloat("step_timeout", 4f);
            float stepScale = entity.config.GetFloat("step_scale", 1f);

            // Entities without a step_texture leave no footprints.
            if (!string.IsNullOrEmpty(stepTexture))
            {
                float height = GameController.instance.worldFacade.GetHeight(position);
                // Places the decal 0.05 above the sampled terrain height.
                position.y = height + 0.05f;

                bool isRightLeg = false;

                // Any other param value counts as the left leg.
                if (param == "Particle_RightLeg")
                    isRightLeg = true;


                GameController.Service<DecalService>().AddDecal(position, entity.transform.rotation.eulerAngles.y, stepTimeout, stepTexture, stepScale, isRightLeg, false);
            }
        }
    }
}
