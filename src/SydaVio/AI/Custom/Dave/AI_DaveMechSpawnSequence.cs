/*
 * Turns Dave into a spawned mech. XML setup builds a fixed list of three child steps. The last
 * step's animation callback starts a coroutine on GameController.instance. That coroutine spawns
 * the configured entity at Dave's position, fades Dave out with shader and FX effects over about
 * four seconds, and then destroys him. The conditional step attaches the TransformationMechLight
 * effect, and either the coroutine or Stop detaches it; the HideDaveEffect shader is likewise
 * stopped by both paths.
 */
using System.Collections;
using SydaVio.BTrees;
using SydaVio.Core;
using System.Xml;
using SydaVio.Entities.Enemies;
using SydaVio.Main.AI.Custom.GnarkBoss;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;
using SydaVio.AI.Timeout;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.AI.Custom.Dave
{
    public class AI_DaveMechSpawnSequence : BTSequence
    {
        /// <summary>
        /// Entity type name read from the "mechName" config key and passed to
        /// EntityFactory.CreateInWorld when the coroutine spawns the mech.
        /// </summary>
        private string spawnType;

        public AI_DaveMechSpawnSequence(GameEntity entity) : base(entity)
        {
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            spawnType = GetConfigString("mechName");

            // Children in this order: a timeout node built with 1, a conditional that runs Action,
            // and an animation node whose end callback starts the spawn.
            childNodes = new BTNode[]
            {
                new AI_Timeout(entity, 1),
                new BTConditionalNode(entity, Action),
                new AI_ShowAnimation(entity, GetConfigString("animation_name"), OnEndAnimationCallback, GetConfigString("event")),
            };
            SetParentToChilds();
        }

        /// <summary>
        /// Attaches the TransformationMechLight effect from the entity's "fxBank" and always
        /// returns true.
        /// </summary>
        private bool Action(GameEntity entity, BTNode node)
        {
            GameController.Service<FXService>()
                .AttachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), "TransformationMechLight");
            return true;
        }

        private void OnEndAnimationCallback()
        {
            entity.transform.AudioPostEvent(entity.name + "_OnDaveCast");
            // The spawn position is taken here, when the animation ends, and the coroutine runs on
            // GameController.instance rather than on this entity.
            GameController.instance.StartCoroutine(SpawnAndDelete(entity, entity.cachedTransform.position));
        }

        public override void Stop()
        {
            base.Stop();
            GameController.Service<FXService>()
                    .DeattachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), "TransformationMechLight");
            GameController.Service<FXService>()
                .StopShaderEffect(entity.gameObject, entity.config.GetString("shaderEffectBank", ""), "HideDaveEffect");
        }

        private IEnumerator SpawnAndDelete(GameEntity entity, Vector3 position)
        {
            // The CharacterController stays disabled for the whole four-second fade and is
            // re-enabled just before the entity is destroyed.
            entity.GetComponent<CharacterController>().enabled = false;
            Hashtable hashtable = new Hashtable();
            hashtable.Add("isRespawnable", false);
            // Spawned level is the player's level plus the "level" config offset (default 1); for
            // example, player level 7 with no "level" key gives internal_level 8.
            hashtable.Add("internal_level", GameController.instance.playerEntity.levelManager.GetLevel() + GetConfigInt("level", 1));

            // The result is cast to EnemyEntity below without a null check, so the "mechName" type
            // has to produce an EnemyEntity.
            BaseEntity mEntity = EntityFactory.CreateInWorld(spawnType, position, hashtable, true, GetConfigString("guid"));
            GameController.Service<QuestTracking>().ResetCache();
            (mEntity as EnemyEntity).SleepAI(2);
            (mEntity as EnemyEntity).AddTarget(GameController.instance.playerEntity.GetCurrentCharacter());
            (entity as EnemyEntity).SleepAI(5);

            string[] effects = entity.config.GetStringArray("shadowEffect");
            if(effects != null && effects.Length > 0)
                GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), effects);
            GameController.Service<FXService>().StartShaderEffect(entity.gameObject, entity.config.GetString("shaderEffectBank", ""), "HideDaveEffect");

            // Two waits of two seconds each: the first lets the hide shader play before the light
            // and shader are removed, and the second comes before destruction.
            yield return new WaitForSeconds(2);
            
            GameController.Service<FXService>()
                .DeattachEffects(entity.gameObject, entity.config.GetString("fxBank", ""),  "TransformationMechLight");
            GameController.Service<FXService>().StopShaderEffect(entity.gameObject, entity.config.GetString("shaderEffectBank", ""), "HideDaveEffect");

            yield return new WaitForSeconds(2);
            entity.GetComponent<CharacterController>().enabled = true;
            EntityFactory.Destroy(entity);
        }
    }
}
