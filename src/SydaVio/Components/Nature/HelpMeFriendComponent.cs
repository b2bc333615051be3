/*
 * When damage is received, relays a call for help to nearby friends. It reads the types that the
 * relationship component tags as friend and searches the configured supportRadius for entities of
 * those types. Each one found is sent OnFriendCallingHelp with the damage source, and receivers
 * without that handler are skipped.
 */
using SydaVio.DamageSystem;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Interfaces;
using SydaVio.Components.Character;
using UnityEngine;

namespace SydaVio.Components.Nature
{
    internal class HelpMeFriendComponent : BaseComponent
    {
        public void OnDamageReceive(DamageBlock damageBlock)
        {
            var cachedRelationComponent = GetComponent<RelationshipComponent>();
            // Without a relationship component nothing is sent.
            if (cachedRelationComponent != null)
            {
                var friendTypes = cachedRelationComponent.GetTagTypes("friend");

                foreach (var friendType in friendTypes)
                {
                    // Each search covers all friend types within the radius read from config.
                    var cachedRaycasts =
                        RaycastHelper.GetEntitiesInRadiusByTypes(transform.position, friendTypes,
                            Entity.config.GetFloat("supportRadius"));

                    foreach (var element in cachedRaycasts)
                    {
                        element.SendMessage("OnFriendCallingHelp",damageBlock.GetSourceEntity(),
                          SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
    }
}
