/*
 * Holds at most one parked mech at a doll anchor and trades it with the player's slots. OnInteract
 * branches on the current slot. From slot 0 it equips the parked mech into a free slot, or opens
 * the garage window when empty. From any other slot it swaps the active mech with the parked one,
 * or just parks the active one. Each parking path ends in SetToSlot, and Save and Load carry the
 * parked mech as a nested SpaceStorage.
 */
using SydaVio.Components.Character;
using SydaVio.Components.Nature;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Interfaces;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.UI.InGame;
using UnityEngine;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Entities.Constructions
{
    public class GarageEntity: ConstructionEntity
    {
        /// <summary>
        /// The parked mech, or null when the garage is empty; OnUpdate keeps its Animator off while
        /// it sits here.
        /// </summary>
        public GameEntity mech;

		/// <summary>
		/// Child found by name in Awake; parked mechs are reparented under it at zero local offset,
		/// and it is null if no such child exists.
		/// </summary>
		protected Transform DollPosition;

        public override void Awake() {
            base.Awake();
            gameObject.AddComponent<InteractReceiverComponent>();

			DollPosition = transform.Find("DollPosition");
        }

        public string GetInteractLabel()
        {            
            // The configured label is treated as a translation key and resolved through the
            // translations database.
            return TranslationsDataBase.GetString(config.GetString("interactLabel", ""));
        }

        public bool IsInteractable()
        {
			return true;
        }

        public override void OnInteract()
        {            
            var playerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();

            var currentSlotId = playerManager.GetCurrentSlotId();

            // Slot 0 is handled on its own: the garage either hands the parked mech out into a
            // free slot or, when empty, opens the garage window.
            if (currentSlotId == 0)
            {
                if (mech != null)
                {
                    // A negative id means no free slot, so the player gets a notice and the mech
                    // stays parked.
                    var slotid = playerManager.GetEmptySlotId();

                    if (slotid < 0)
                    {
                        GameController.Service<LevelNotificationService>().ShowInstant("", T._("_GARAGE_NO_SLOT"), 3);
                        return;
                    }

                    // Spells are stopped and slot 0's queued actions are flushed before the
                    // selected slot changes.
                    GameController.Service<SpellSystemService>().StopAll();

                    playerManager.GetSlot(0).GetComponent<Components.ControlSystem.PlayerController>().FlushActions();
                    GameController.Service<LevelNotificationService>().ShowInstant("", T._("_GARAGE_EQUIPPED"), 3);
                    playerManager.CreateFromDoll(mech.gameObject, slotid);
                    playerManager.Select(slotid, true);
                    playerManager.GetSlot(-1).GetComponent<Animator>().enabled = true;
                    playerManager.GetSlot(-1).UpdateEquipment();

                    // Clearing mech marks the garage empty, so the next interaction from slot 0
                    // opens the window instead.
                    mech = null;
                    return;
                }
                else
                {
                    // The window gets a reference back to this garage before it is shown.
                    var window = GameController.Service<UIWindowServices>().GetWindow<UI.UISystem.Garage.GarageWindow>();
                    window.mainGarage = this;
                    window.SetActive(true);
                    GameController.Service<LevelNotificationService>().ShowInstant("", T._("_GARAGE_REQUIRE_GOLIATH"), 3);
                    return;
                }
            }

            // From a non-zero slot: swap when a mech is parked, otherwise just park the active
            // one.
            if (mech != null)
            {
                var id = playerManager.GetCurrentSlotId();
                // The parked mech is kept in a local because SetToSlot below overwrites mech with
                // the entity just removed from the slot; reading mech after that would rebuild the
                // wrong one.
                var otherMech = mech;
                var current = playerManager.RemoveGet(id, true);
                
                // Any projectile under the removed mech's bullet anchor is destroyed before it is
                // parked.
                DestroyBullet(current);

                if (current != null)
                {
                    SetToSlot(current);
                }
                playerManager.CreateFromDoll(otherMech.gameObject, id);
                playerManager.Select(id);
                playerManager.GetSlot(-1).GetComponent<Animator>().enabled = true;
                playerManager.GetSlot(-1).UpdateEquipment();

                // The shader manager is optional; when present, its materials are copied on the
                // newly built slot entity.
                var sm = playerManager.GetSlot(-1).GetComponent<Components.ShaderManagerComponent.ShaderManagerComponent>();

                if (sm != null)
                {
                    sm.CopyMaterials();
                }

                GameController.Service<LevelNotificationService>().ShowInstant("", T._("_GARAGE_EXCHANGE"), 3);

                AudioHelper.PostEvent("Play_MechGarage");

            }
            else
            {

                var id = playerManager.GetCurrentSlotId();
                var current = playerManager.RemoveGet(id, true);
                DestroyBullet(current);

                if (current != null)
                {
                    SetToSlot(current);
                    GameController.Service<LevelNotificationService>().ShowInstant("", T._("_GARAGE_STORED"), 3);
                }

                AudioHelper.PostEvent("Play_MechGarage");
            }
        }

		/// <summary>
		/// Breaks the parked mech down through its MechMakerComponent, disables and hides it, then
		/// empties the garage; does nothing when no mech is parked.
		/// </summary>
		internal void DestroyToInventory(){
			if (mech != null) {
				var maker = mech.GetComponent<MechMakerComponent> ();
				maker.DestroyToInventory ();

				var entity = mech.GetComponent<CharacterEntity> ();

                entity.SetEnabled(false);

                mech.gameObject.SetActive(false);
                mech = null;
			} 
		}


        public override void OnUpdate()
        {
            // The Animator is switched off on every update, so a parked mech stays still even if
            // something re-enables it.
            if (mech != null)
            {
                var controller = mech.GetComponent<Animator>();

                if (controller != null && controller.enabled)
                	controller.enabled = false;
            }
        }

        /// <summary>
        /// Parks an entity: it stops damage effects, hides the health card and disables the entity.
        /// It then pins the entity to DollPosition with zero local position and rotation, makes it
        /// the parked mech, activates its GameObject and sets pausedSelf.
        /// </summary>
        internal void SetToSlot(CharacterEntity entity)
        {
            var damageEffect = entity.GetComponent<DamageEffectProcessor>();
            if (damageEffect != null)
            {
                damageEffect.StopAllEffects();
            }
            GameController.Service<UIHealthCardManager>().HideCard(entity);
            entity.SetEnabled(false);

            entity.transform.parent = DollPosition;
            entity.transform.localPosition = Vector3.zero;
            entity.transform.localRotation = Quaternion.identity;

            mech = entity;


            mech.gameObject.SetActive(true);
            mech.pausedSelf = true;

            var controller = mech.GetComponent<Animator>();

            if (controller != null && controller.enabled)
                controller.enabled = false;
        }

        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);
            // The garage always starts empty here, then either restores a saved mech or builds a
            // preset.
            mech = null;

            var isLoaded = storage.GetBool("garage_loaded", false);

            if (isLoaded)
            {
                // Saved case: an empty mech is recreated by the saved name, given a
                // CharacterEntity and loaded from the nested storage before being parked.
                var playerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();
                var name = storage.GetString("garage_loaded_name", "");
                var mechStorage = (SpaceStorage)storage.GetObject("garage_loaded_storage");
                var gameobj = playerManager.CreateEmptyMech(name);
                mech = gameobj.AddComponent<CharacterEntity>();

                mech.Load(mechStorage);

                mech.GetComponent<CharacterEntity>().SetEnabled(false);

                SetToSlot(mech.GetComponent<CharacterEntity>());


            }
            else if (config.GetString("alreadyCheckScatterData", "") != "true")
            {
                // The flag is set before scatter data is read, so later loads skip this branch
                // even when no preset was found.
                config.Set<string>("alreadyCheckScatterData", "true");
                var attr = storage.GetObject("scatterData") as System.Collections.Hashtable;

                if (attr != null)
                {
                    // A preset gives the mech name plus body, head, legs and hand parts, which are
                    // fed to the MechMakerComponent.
                    if (attr["garage_preset"] as string == "true")
                    {
                        var playerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();
                        
                        var name = attr["mech"] as string;
                        var gameobj = playerManager.CreateEmptyMech(name);
                        mech = gameobj.AddComponent<CharacterEntity>();

                        var maker = mech.GetComponent<MechMakerComponent>();

                        maker.SetBody(attr["body"] as string);
                        maker.SetHead(attr["head"] as string);
                        maker.SetLegs(attr["legs"] as string);
                        maker.SetHands(attr["hand"] as string);

                        mech.GetComponent<CharacterEntity>().SetEnabled(false);

                        SetToSlot(mech.GetComponent<CharacterEntity>());                        
                    }
                }                
            }
        }

        /// <summary>
        /// Searches for a child named "bullet_place", then "bullet place", and destroys the
        /// GameEntity on its first child; a null entity or missing anchor does nothing.
        /// </summary>
        private void DestroyBullet(GameEntity entity)
        {
            if (entity == null)
            {
                return;
            }            
            var bullet_place = entity.cachedTransform.FindTransformByName("bullet_place");
            if (bullet_place == null)
            {
                bullet_place = entity.cachedTransform.FindTransformByName("bullet place");
            }            
            if (bullet_place != null && bullet_place.childCount > 0)
            {
                var child = bullet_place.GetChild(0).GetComponent<GameEntity>();
                if (child != null)
                {
                    EntityFactory.Destroy(child, false);
                }
            }
        }

        /// <summary>
        /// Writes garage_loaded plus the mech's name and a nested SpaceStorage, using the same keys
        /// Load reads back.
        /// </summary>
        public override void Save(SpaceStorage storage)
        {
            base.Save(storage);

            if (mech != null)
            {
                storage.SetBool("garage_loaded", true);

                storage.SetString("garage_loaded_name", mech.name);
                var mechStorage = new SpaceStorage();
                mech.GetComponent<CharacterEntity>().Save(mechStorage);

                storage.SetObject("garage_loaded_storage", mechStorage);
            }
            else
            {
                storage.SetBool("garage_loaded", false);                
            }
        }
    }
}
