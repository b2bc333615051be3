/*
 * Adds a RelationshipComponent in Awake. When the entity takes damage, it sends
 * "OnFriendCallingHelp", with the damage source, to entities of its "friend" tag types within
 * "supportRadius".
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Main;
using SydaVio.Extensions;

using SydaVio.Components.Character;
using SydaVio.DamageSystem;
using SydaVio.Helpers;

namespace SydaVio.Components.Nature
{
    public class SupportComponent : BaseComponent
    {
        public override void Awake()
        {
            base.Awake();

            gameObject.AddComponent<RelationshipComponent>();
        }

        public void OnDamageReceive(DamageBlock damageBlock)
        {
            var friendTypes = GetComponent<RelationshipComponent>().GetTagTypes("friend");

            // The radius defaults to 0 when the config gives none.
            var entities = RaycastHelper.GetEntitiesInRadiusByTypes(transform.position, friendTypes, gameObject.GetGameEntity().config.GetFloat("supportRadius", 0));

            foreach (GameEntity entity in entities)
            {
                entity.SendMessage("OnFriendCallingHelp", damageBlock.GetSourceEntity(), SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
