/*
 * Blinks a light found on this object or its children by toggling it each time the repeating timer
 * ticks during OnUpdate. It posts an audio start event when the entity loads, and a stop event
 * when it unloads and again before destruction.
 */
using UnityEngine;
using SydaVio.Helpers;

namespace SydaVio.Entities
{
    public class LightBlinker : GameEntity
    {
        private Timer timer = new Timer(0.5f, -1);
        private UnityEngine.Light light;

        public override void Awake()
        {
            base.Awake();
            // OnUpdate uses this reference with no null check, so the prefab needs a Light on
            // itself or on a child.
            light = gameObject.GetComponentInChildren<UnityEngine.Light>();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (timer.Tick())
            {
                // Toggling, rather than setting a fixed state, keeps the blink relative to
                // whatever state the light started in.
                light.enabled = !light.enabled;
            }
        }

        public override void Load(Zentevel.WorldStream.Grid.SpaceStorage storage)
        {
            base.Load(storage);
            Extensions.TransformExtensions.AudioPostEvent(cachedTransform, "Play_LightRadio_Start");
        }

        public override void OnUnload()
        {
            Extensions.TransformExtensions.AudioPostEvent(cachedTransform, "Play_LightRadio_Stop");
            base.OnUnload();
        }

        public override void PreDestroy()
        {
            Extensions.TransformExtensions.AudioPostEvent(cachedTransform, "Play_LightRadio_Stop");
            base.PreDestroy();
        }
    }
}
