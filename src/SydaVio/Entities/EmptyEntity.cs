/*
 * Defines a game entity that adds nothing to the base behaviour.
 */
using UnityEngine;

namespace SydaVio.Entities
{
    public class EmptyEntity : GameEntity
    {
        public override void Awake()
        {
            base.Awake();
        }
    }
}
