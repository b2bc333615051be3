/*
 * When this entity dies, it sends "OnSkullDestroyed" to the first "SnowTrollTotem" entity found
 * within radius 1 of its position.
 */
using System.Linq;

using UnityEngine;

using SydaVio.Core;
using SydaVio.Main;
using SydaVio.Extensions;
using SydaVio.Helpers;

namespace SydaVio.Components.Nature
{
    public class TotemSkullComponent : BaseComponent
    {
        public override void Awake()
        {
            base.Awake();
        }

        public void OnDeath()
        {
            var skulls = RaycastHelper.GetEntitiesInRadiusByTypes(transform.position, new string[]
		{
			"SnowTrollTotem"
		}, 1);

            // If several totems are in range, only the first one returned gets the message.
            GameEntity entity = skulls.FirstOrDefault();

            if (entity != null)
            {
                entity.SendMessage("OnSkullDestroyed", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
