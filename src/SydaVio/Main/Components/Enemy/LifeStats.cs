/*
 * Saved under life_deaths and life_time, and both load as 0 when absent. At run time deaths only
 * grows. lifeTime grows on each update and only OnRespawn sets it back, so after a death it keeps
 * counting until the respawn.
 */
using UnityEngine;
using SydaVio.Components;
using SydaVio.Components.Character;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Main.Components.Enemy
{
    // Counts the lives of an entity: how many times it died and how long the current life has lasted.
    public class LifeStats : BaseComponent
    {
        public int deaths;
        public float lifeTime;

        public override void OnUpdate()
        {
            base.OnUpdate();
            lifeTime += Time.deltaTime;
        }

        public void OnHealthStateChanged(HealthComponent.HEALTH_STATE state)
        {
            if (state == HealthComponent.HEALTH_STATE.STATE_DEATH)
            {
                // Each STATE_DEATH report counts, so two reports for one death count twice.
                deaths++;
            }
        }

        public void OnRespawn()
        {
            lifeTime = 0f;
        }

        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            storage.SetInt("life_deaths", deaths);
            storage.SetFloat("life_time", lifeTime);
        }

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            deaths = storage.GetInt("life_deaths", 0);
            lifeTime = storage.GetFloat("life_time", 0f);
        }
    }
}
