/*
 * Makes a game entity that only attaches a GDSControlScript component to its own game object when
 * it wakes, leaving all other behaviour to that component and the base entity.
 */
using SydaVio.AI.Moving;
using SydaVio.AI.Wandering;
using SydaVio.BTrees;
using SydaVio.Components;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Components.GDS;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Entities.Triggers
{
    public class GDSTrigger : GameEntity
    {
        public override void Awake()
        {
            base.Awake();
            this.gameObject.AddComponent<GDSControlScript>();
        }
    }
}
