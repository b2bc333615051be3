/*
 * Swaps between two eye transforms named in config: normal eyes while the entity has no target,
 * angry eyes while it has one. Awake finds both and starts with the normal eyes shown. OnUpdate
 * only toggles when the wanted set is not already active, so SetActive is not called every frame.
 */
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Components.Enemy.Custom
{
    public class RobotZombieEyesComponent : BaseComponent
    {
        private Transform angryEyes;

        private Transform normalEyes;

        public override void Awake()
        {
            base.Awake();
            // The config must name transforms that exist under the entity, since both results are
            // used later without a null check.
            this.angryEyes = this.Entity.cachedTransform.FindTransformByName(this.Entity.config.GetString("angryEyesTransform", ""));
            this.normalEyes = this.Entity.cachedTransform.FindTransformByName(this.Entity.config.GetString("normalEyesTransform", ""));

            this.normalEyes.gameObject.SetActive(true);
            this.angryEyes.gameObject.SetActive(false);
        }

        public override void OnUpdate()
        {
            if(this.Entity.IsHaveTarget())
            {
                if(!this.angryEyes.gameObject.activeSelf)
                {
                    this.angryEyes.gameObject.SetActive(true);
                    this.normalEyes.gameObject.SetActive(false);
                }
            }
            else
            {
                if(!this.normalEyes.gameObject.activeSelf)
                {
                    this.normalEyes.gameObject.SetActive(true);
                    this.angryEyes.gameObject.SetActive(false);
                }
            }
        }
    }
}
