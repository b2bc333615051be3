/*
 * Decides whether the player may interact with an entity and carries the interaction out.
 * IsInteractable applies enemy state, sector and facing checks from config, then lets a GDS script
 * rule, then asks sibling IInteractableComponents, and finally falls back to the entity's own
 * isInteract setting. OnInteract reports a quest event and runs the GDS script, which may end
 * processing. Otherwise it hands the interaction to sibling components and, for self interaction,
 * advances a counter that fires configured messages and wraps at the configured cycle length. The
 * counter and the interaction flag are saved and loaded.
 */
using SydaVio.Components.GDS;
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Entities.Enemies;
using SydaVio.Helpers;
using SydaVio.Interfaces;
using SydaVio.QuestSystem;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Интерактное устройство
    /// Содержит логику интерактной системы
    /// Работа с ней через GDS скриптер
    /// </summary>
    public class InteractReceiverComponent : BaseComponent, IInteractable
    {
        /// <summary>
        /// Count of interact actions
        /// </summary>
        public int CountOffInteraction = 0;

        /// <summary>
        /// Specifies the current number of actions over the device
        /// </summary>
        public int NumberCountOfInteraction = 0;

        /// <summary>
        /// Animation change by interaction animation
        /// </summary>
        public string AnimationStateName = "";

        /// <summary>
        /// Animation change by interaction animation at the moment of the first interaction
        /// </summary>
        public string StartAnimationStateName = "";

        /// <summary>
        /// Установка обработчика объекта
        /// </summary>
        private GDSControlScript gds;

        /// <summary>
        /// Interactable components
        /// </summary>
        private IInteractableComponents[] allInteracted;

        /// <summary>
        /// Is interactable object
        /// </summary>
        private bool InteractionFlag = true;

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            if (gds == null)
            {
                gds = gameObject.GetComponent<GDSControlScript>();
            }

            if (Entity.config != null)
            {
                // Config gives the cycle length and the animator state names; the counter and flag
                // come from storage, and InteractionFlag defaults to true.
                CountOffInteraction = Entity.config.GetInt("interactCount");
                AnimationStateName = Entity.config.GetString("interactAnimatorState");
                StartAnimationStateName = Entity.config.GetString("interactStartAnimatorState");
            }

            NumberCountOfInteraction = storage.GetInt("NumberCountOfInteraction");
            InteractionFlag = storage.GetBool("InteractionFlag", true);

            // Collected once on load; until then allInteracted is null and the loops that use it
            // are skipped.
            allInteracted = GetComponents<IInteractableComponents>();
        }

        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            storage.SetInt("NumberCountOfInteraction", this.NumberCountOfInteraction);
            storage.SetBool("InteractionFlag", this.InteractionFlag);
        }

        /// <summary>
        /// Return localized text of interact button
        /// Button should be visible only if component interactable
        /// </summary>
        /// <returns></returns>
        public string GetInteractLabel()
        {            
            // Without config there is no label.
            if(Entity.config == null)return "";
            string _ret = T._(Entity.config.GetString("interactLabel"));
            // For environment entities that also expose a level, the level number is put into the
            // translated label through the template helper under the key level.
            if(Entity is EnviromentEntity && Entity is Main.Components.Character.Interfaces.ILevelInterface)
            {                                
                _ret = StringHelper.Template(_ret, new System.Collections.IDictionary[] {
                    new System.Collections.Generic.Dictionary<string,string>{                        
                        {"level",(Entity as Main.Components.Character.Interfaces.ILevelInterface).GetLevel().ToString()}
                    }                    
                });
            }
            return _ret;
        }

        /// <summary>
        /// Flag for interact
        /// </summary>
        /// <returns>True for possible interact through script or another condition</returns>
        public bool IsInteractable()
        {
            gds = gameObject.GetComponent<GDSControlScript>();
            // A dead enemy, or an attackable enemy that currently has a target, cannot be
            // interacted with.
            if (Entity is EnemyEntity)
            {
                var ent = Entity as EnemyEntity;
                if (ent.isDeath)
                    return false;
                if(ent.IsAttackable() == true && ent.IsHaveTarget())return false;
            }

            // An interact_sector above 0 requires the player to be inside that hit sector of the
            // entity; a non_interact_sector above 0 rejects a player who is inside it. The default
            // of -1 turns either check off.
            var sector = Entity.config != null ? Entity.config.GetInt("interact_sector", -1) : -1;
            if (sector > 0)
            {
                if (!HitHelper.CheckHitEntity(Entity, GameController.instance.playerEntity, sector))
                {
                    return false;
                }
            }

            sector = Entity.config != null ? Entity.config.GetInt("non_interact_sector", -1) : -1;
            if (sector > 0)
            {
                if (HitHelper.CheckHitEntity(Entity, GameController.instance.playerEntity, sector))
                {
                    return false;
                }
            }

            // Any interact_dot above the -2 default turns on a test of the player's position
            // against the entity's forward direction, called with an angle of 90.
            var minDot = Entity.config != null ? Entity.config.GetFloat("interact_dot", -2) : -2;
            if (minDot > -2)
            {
                if (!HitHelper.IsPointHitted(
                    Entity.cachedTransform.position,
                    Entity.cachedTransform.forward,
                    GameController.instance.playerEntity.cachedTransform.position,
                    90
                    ))
                {
                    return false;
                }
            }

            // Unless lock_gds is set, an attached GDS script decides first: 0 refuses, a positive
            // value allows, and a negative value falls through to the checks after it.
            if (Entity.config == null || !Entity.config.GetBool("lock_gds", false))
            {
                if (gds != null && gds.HaveScript())
                {
                    var interact = gds.IsInteractable();
                    if (interact == 0)
                        return false;

                    if (interact > 0)
                        return true;
                }
            }

            // Any sibling component that reports NeedInteract makes the entity interactable; a
            // chest always does.
            if (allInteracted != null)
            {
                for (int i = 0; i < allInteracted.Length; i++)
                {
                    if(allInteracted[i].NeedInteract())
                    return true;
                }
            }
            
            // Last resort: the entity's own isInteract config combined with InteractionFlag.
            return SelfInteract();
        }
        
        /// <summary>
        /// Check self interaction of this entity
        /// </summary>
        /// <returns></returns>
        private bool SelfInteract()
        {
            if (Entity.config == null)
                return false;

            return Entity.config.GetBool("isInteract", false) && InteractionFlag;
        }

        /// <summary>
        /// Установка активности флага взаимодействия объекта
        /// </summary>
        /// <param name="flag"></param>
        public void SetInteractFlag(string flag)
        {
            // Any string other than exactly "true" turns self interaction off, so "True" counts as
            // false.
            InteractionFlag = flag == "true";
        }

        /// <summary>
        /// Использование устройства (интерактивное меню)
        /// Вызывыется через GDS скриптер
        /// </summary>
        public void OnInteractUse()
        {
            // Runs an interaction with no source entity, so #source events receive null.
            OnInteract(null);
        }

        /// <summary>
        /// Send message to GDS interact is started
        /// This method called in interaction logic component
        /// </summary>
        public void OnInteractActionStarted()
        {
            // Uses the gds reference last cached by OnLoad, IsInteractable or OnInteract.
            if (gds != null && gds.HaveScript())
            {
                gds.InteractActionStarted();
            }
        }

        /// <summary>
        /// Interact with object
        /// </summary>
        /// <param name="source"></param>
        public void OnInteract(GameEntity source)
        {
            // The quest event fires on every interaction, even when a GDS script stops the rest.
            GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("OBJECT_INTERACTED", Entity.GUID);

            if (Entity.config == null || !Entity.config.GetBool("lock_gds", false))
            {
                gds = gameObject.GetComponent<GDSControlScript>();
                if (gds != null && gds.HaveScript())
                {
                    // The script is given the number this interaction will have, the counter + 1.
                    // Unless the script asks for receiver logic, processing ends here and the
                    // counter does not advance.
                    gds.Interact(source, NumberCountOfInteraction + 1);
                    if (!gds.IsNeedInteractReciverLogic())
                        return;
                }
            }

            // The source is recorded on the environment state component before the other
            // components act.
            var cachedController = gameObject.GetComponent<EnviromentStateComponent>();
            if (cachedController != null)
                cachedController.lastSource = source;

            if (allInteracted != null)
            {
                for (int i = 0; i < allInteracted.Length; i++)
                {
                    // Components see the same upcoming number, for example 1 on the first
                    // interaction, because the counter is only incremented afterwards.
                    if(allInteracted[i].NeedInteract())
                    allInteracted[i].Interact(source, NumberCountOfInteraction + 1);
                }
            }

            if (Entity.config != null && SelfInteract())
            {
                // Only self interaction advances the counter.
                NumberCountOfInteraction++;
                if (Entity.config.GetString("conditionsFile", "") != "") GameController.Service<Main.Services.NPCConditionService.NPCConditionService>().DoAction(Entity);
                // interact_number lists the counter values that trigger events; on a match, each
                // string in interact_event_<n> is sent as a message. "Open" sends Open with no
                // argument, "Open:#source" passes the interacting entity, and "Open:5" passes the
                // string "5"; text after a second colon is ignored. Only the first matching entry
                // is used.
                var list = Entity.config.GetIntArray("interact_number");
                for (int i = 0; i < list.Length; i++)
                {
                    if (list[i] == NumberCountOfInteraction)
                    {
                        var eventList = Entity.config.GetStringArray("interact_event_" + list[i]);
                        for (int j = 0; j < eventList.Length; j++)
                        {
                            var eventArray = eventList[j].Split(':');
                            if (eventArray.Length == 1)
                            {
                                gameObject.SendMessage(eventArray[0], SendMessageOptions.DontRequireReceiver);
                            }
                            else
                            {
                                if (eventArray.Length > 1)
                                {
                                    if (eventArray[1] == "#source")
                                        gameObject.SendMessage(eventArray[0], source, SendMessageOptions.DontRequireReceiver);
                                    else
                                        gameObject.SendMessage(eventArray[0], eventArray[1],
                                            SendMessageOptions.DontRequireReceiver);
                                }
                            }

                        }
                        break;
                    }
                }
            }

            // Finishing a cycle rewinds the counter: with interactCount 3, the third self
            // interaction sets it back to 0 and the events for 1 to 3 repeat. With interactCount
            // 0, a counter that has advanced never matches and is not rewound here.
            if (NumberCountOfInteraction == CountOffInteraction)
            {
                NumberCountOfInteraction = 0;
            }
        }

        /// <summary>
        /// Set interact count
        /// </summary>
        /// <param name="i">Set interact count</param>
        public void SetInteractCount(string i)
        {
            // int.TryParse leaves the counter at 0 when the text is not a number.
            int.TryParse(i, out NumberCountOfInteraction);
        }
    }
}
