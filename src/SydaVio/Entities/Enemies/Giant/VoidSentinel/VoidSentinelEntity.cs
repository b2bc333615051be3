/*
 * A four-legged sentinel boss that takes hits through GiantBossPart components added to LEG_1 to
 * LEG_4. Each part is parented under one of four palm bones so it follows the animation. The parts
 * are linked to this entity, hidden in Awake, shown on Load and hidden again in PreDestroy.
 * Becoming visible while alive pushes the boss onto the camera's boss stack; hiding, death
 * completion or becoming visible after death pull it off. Only a CharacterEntity may attack the
 * body, nothing can target it, and GetParrentTarget returns the nearest leg.
 */
using System;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Entities.Camera;
using SydaVio.Components.Character;
using SydaVio.Main.Entities.Enemies.Giant;
using SydaVio.Extensions;
using UnityEngine;
using Object = UnityEngine.Object;
namespace SydaVio.Entities.Enemies.Giant.VoidSentinel
{
    public class VoidSentinelEntity : EnemyEntity, IBoss
    {
        private readonly GiantBossPart[] parts = new GiantBossPart[4];

        public override void Awake()
        {
            base.Awake();

            // Each child must exist under this transform, or Awake throws before any part is
            // linked.
            parts[0] = cachedTransform.FindChild("LEG_1").gameObject.AddComponent<GiantBossPart>();
            parts[1] = cachedTransform.FindChild("LEG_2").gameObject.AddComponent<GiantBossPart>();
            parts[2] = cachedTransform.FindChild("LEG_3").gameObject.AddComponent<GiantBossPart>();
            parts[3] = cachedTransform.FindChild("LEG_4").gameObject.AddComponent<GiantBossPart>();

			// LEG_1 and LEG_2 sit on the " 1" palm bones; because of GiantBossPart's name check,
			// only these two disable their colliders while the animator is in a punch-tagged
			// state.
			parts[0].cachedTransform.parent = cachedTransform.AdvancedFind("English DragonLLegPalm 1");
			parts[1].cachedTransform.parent = cachedTransform.AdvancedFind("English DragonRLegPalm 1");
			parts[2].cachedTransform.parent = cachedTransform.AdvancedFind("English DragonLLegPalm");
			parts[3].cachedTransform.parent = cachedTransform.AdvancedFind("English DragonRLegPalm");


            for (int index = 0; index < parts.Length; index++)
            {
                parts[index].SetParent(this);
            }

            // The parts stay hidden until Load.
            SetPartsActive(false);
        }
        public void SetPartsActive(bool flag)
        {
            for (int index = 0; index < parts.Length; index++)
            {
                parts[index].gameObject.SetActive(flag);
            }
        }

        public override void Load(Zentevel.WorldStream.Grid.SpaceStorage storage)
        {
            base.Load(storage);
            SetPartsActive(true);
        }

        public override void PreDestroy()
        {
            base.PreDestroy();
            SetPartsActive(false);
        }

        public override void OnDeathComplete(TimerResult result)
        {
            base.OnDeathComplete(result);
            CameraEntity.current.UnstackBoss(this);
        }
        public override void OnChangeVisibility(bool flag)
        {
            base.OnChangeVisibility(flag);
            if (flag && !isDeath)
            {
                CameraEntity.current.StackBoss(this);
            }
            else
            {
                CameraEntity.current.UnstackBoss(this);
            }
        }
        public override bool IsAttackable(GameEntity byEntity = null)
        {
            // A null or non-character attacker gets false.
            return byEntity is CharacterEntity;
        }
        public override bool IsTargetable(GameEntity byEntity = null)
        {
            return false;
        }

        public override void ShowHealthBar()
        {

        }

        public GameEntity GetParrentTarget(GameEntity byEntity)
        {
            GameEntity target = null;
            float minDistance = float.MaxValue;
            for (int index = 0; index < parts.Length; index++)
            {
                // Example: legs 5, 1, 3 and 1 units away give parts[1], since a tie does not
                // replace the pick.
                var distance = Vector3.Distance(parts[index].cachedTransform.position, byEntity.cachedTransform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    target = parts[index];
                }
            }

            return target;
        }
    }
}
