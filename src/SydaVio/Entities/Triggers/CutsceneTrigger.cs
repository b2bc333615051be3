/*
 * Plays a configured cutscene the first time the player enters this trigger collider. It keeps
 * that fact through Save and Load so the cutscene does not replay after loading.
 */
using SydaVio.AI.Moving;
using SydaVio.AI.Wandering;
using SydaVio.BTrees;
using SydaVio.Components;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Entities.Triggers
{
    public class CutsceneTrigger : GameEntity
    {
        private bool isRunned = false;
        public override void OnTriggerEnter(Collider c)
        {
            base.OnTriggerEnter(c);
            if (!isRunned && c.gameObject.IsPlayer())
            {
                // Set before Run so that a second enter event while the cutscene starts cannot
                // trigger it again.
                isRunned = true;
                Run();
            }
        }

        public override void Save(SpaceStorage storage)
        {
            base.Save(storage);
            storage.SetBool("isRunned", isRunned);
        }

        public override void Load(SpaceStorage storage)
        {
            // A missing key means the cutscene has not run yet.
            isRunned = storage.GetBool("isRunned", false);
            base.Load(storage);
        }

        public void Run()
        {
            GameController.Service<CutSceneService>().Show(config.GetString("scene", ""), null);
        }
    }
}
