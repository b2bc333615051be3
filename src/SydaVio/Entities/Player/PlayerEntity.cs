/*
 * Drives the player object, which holds several character slots through PlayerManager and acts
 * through the current slot's character. Awake sets a fixed GUID, adds the level and slot managers,
 * and creates a separate depth-of-field point that LateUpdate keeps above the player. Update
 * counts down the battle timer, clears war fog near the player, and every 0.3 seconds looks up the
 * room under the player to raise room-change events and audio switches. Save and Load store the
 * home position and the gadget bar. The Pass methods forward damage hooks to the characters in
 * slots other than the current one.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Components.Character;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Components.Character;
using SydaVio.Main.Helpers;
using SydaVio.Main.Interfaces;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.UI;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem;
using SydaVio.UI.UISystem.Gadgets;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.WorldGenerator;
using SydaVio.WorldGenerator.Containers;
using SydaVio.Zentevel.WorldStream.Grid;

using UISlot = SydaVio.UI.UISystem.HeroWindow.UISlot;

namespace SydaVio.Entities.Player
{
	/// <summary>
	/// Player controller
	/// </summary>
    public class PlayerEntity : GameEntity
	{
		public delegate void RoomChanged(string roomName);

		/// <summary>
		/// Raised from WatchBiomsAround when the player enters a room with a different name.
		/// </summary>
		public event RoomChanged OnRoomChanged;

		public const string EVENT_PLAYER_LEVEL_LOADED = "PLAYER_LEVEL_LOADED";
		public const string EVENT_PLAYER_LEVEL_UPDATE = "PLAYER_LEVEL_UPDATE";

        public PlayerLevelManager levelManager;

		public float dofHeight = 2.0f;
		public Transform dofTransform;

        public Vector3 homePosition;
        public PlayerManager playerManager;

        bool isBound = false;
		
		/// <summary>
		/// Static and toggled from the console, so the setting is shared by all players rather than
		/// kept on this instance.
		/// </summary>
		public static bool isGodModDamage = false;

        string currentRoom = "land";
		
		/// <summary>
		/// Ticked by frame time in Update to pace war-fog clearing.
		/// </summary>
		Timer tFog = new Timer( 1.0f, -1 );
		/// <summary>
		/// Countdown in seconds to the next room lookup. It starts at 0.2 in Awake and is reset to
		/// 0.3 after each lookup.
		/// </summary>
		float timeoutLandScanning;
		/// <summary>
		/// Seconds of battle left. It is set to 10 by SetBattleTimeout and decreased in Update.
		/// </summary>
		public float battleTimeout;
		
		public bool isGodMod = false;

        /// <summary>
        /// Guid of the last killer, paired with the game time it was recorded at in killGameTime.
        /// </summary>
        string killer;

        float killGameTime;

        public override void Awake()
        {
            // Runs first so cachedTransform is available for placing dofTransform below.
            FillEntityCache();
            GUID = "PLAYER_GUID";
            __isStatic = false;

            // The managers are added before GetLevel is called and before any code reaches the
            // current character through playerManager.
            levelManager = gameObject.AddComponent<PlayerLevelManager>();
            playerManager = gameObject.AddComponent<PlayerManager>();

            SetAlwaysVisible( true );
            timeoutLandScanning = 0.2f;
            // The depth-of-field point is its own GameObject, not a child, so LateUpdate moves it
            // by hand each frame.
            dofTransform = new GameObject( "dofPoint" ).transform;
            dofTransform.position = cachedTransform.position + Vector3.up * 2.0f;
            GlobalEvents.Execute(EVENT_PLAYER_LEVEL_LOADED, levelManager.GetLevel());
            Main.Helpers.MegaConsole.AddFunc("God Mode " + name, MegaConsole, InitMegaconsole);

            // Each level update refreshes the spells of whichever character is current at that
            // moment.
            GlobalEvents.AttachToEvent(EVENT_PLAYER_LEVEL_UPDATE, (s, objects) => GetCurrentCharacter().UpdateSpells());
        }

        int InitMegaconsole()
        {
            return 0;
        }

        /// <summary>
        /// Draws two IMGUI toggles for the console panel, writing straight into isGodMod and the
        /// static isGodModDamage.
        /// </summary>
        int MegaConsole()
        {
            GUILayout.BeginVertical(GUILayout.Width(150));
            isGodMod = GUILayout.Toggle(isGodMod, "Enable/Disable");
			isGodModDamage = GUILayout.Toggle(isGodModDamage, "Mega Damage");
            GUILayout.EndVertical();
            return 0;
        }

		/// <summary>
		/// Sets the battle timeout. Always call this method if Hero received damage or fired damage to enemy.
		/// This will refresh period of battle
		/// </summary>
		public void SetBattleTimeout()
		{
			// Battle lasts 10 seconds from the last call. After a hit, IsInBattle stays true until
			// Update has subtracted 10 seconds of frame time.
			battleTimeout = 10.0f;
		}

	    public void SetKiller(string guid)
	    {
	        killer = guid;
	        killGameTime = GameController.instance.gameTime;
	    }

		public bool IsAnyShelterAround()
		{
			return GameController.Service<WorldShelterManager>().IsPlayerInShelter();
		}

	    /// <summary>
	    /// Whole seconds since SetKiller when the guid matches. For example, killGameTime 100 and
	    /// gameTime 112.6 give 13. Any other guid gives int.MaxValue.
	    /// </summary>
	    public int GetKillerTimeout(string guid)
	    {
	        if (killer == guid)
	        {
		        return Mathf.RoundToInt(GameController.instance.gameTime - killGameTime);
	        }

	        return int.MaxValue;
	    }

		public void RotateTo( Vector3 position )
		{
			// The y offset is zeroed so the look rotation only turns the player around the
			// vertical axis.
			var dx = position - transform.position;
			dx.y = 0;

			var ang = Quaternion.LookRotation( dx );
			GetCurrentCharacter().transform.rotation = ang;
            GetCurrentCharacter().SetRotateTarget(position, 0);
			// The root, the current character and its rotate target all get the same heading.
			transform.rotation = ang;
		}
		
		/// <summary>
		/// Check if the is in battle. If not, it can be used for switch some game logic e.g. level of combat regeneration
		/// </summary>
		/// <returns></returns>
		public bool IsInBattle()
		{
			return battleTimeout > 0.0f;
		}

	    public int GetAutopilotCount()
        {
            return playerManager.GetAutopilotCount();
        }

		public override void Start()
		{
		    gameObject.AddComponent<GamepadLockTarget>();
            base.Start();
		}

	    public override void Save(SpaceStorage storage)
	    {
	        base.Save(storage);

            var gadgetWindow = GameController.Service<UIWindowServices>().GetWindow<UIGadgetWindow>();
		    var array = gadgetWindow.GetControl<UIGadgetController>().Save();

            // The gadget bar's saved array is stored beside the home position in the same storage.
            storage.SetObject("gadgetData", array);
	        storage.SetVector3("homePosition", homePosition);
	    }

	    public override void Load(SpaceStorage storage)
	    {
	        base.Load(storage);
            
	        var gadgetData = storage.GetObject("gadgetData") as string[];

            // Older saves without gadget data leave the gadget bar as it is.
            if (gadgetData != null)
            {
                var gadgetWindow = GameController.Service<UIWindowServices>().GetWindow<UIGadgetWindow>();
                var ctrl = gadgetWindow.GetControl<UIGadgetController>();
                ctrl.Load(gadgetData);
            }

            homePosition = storage.GetVector3("homePosition");

            // The level-loaded event is raised again so listeners pick up the level that was just
            // restored.
            GlobalEvents.Execute(EVENT_PLAYER_LEVEL_LOADED, levelManager.GetLevel());
	    }

        public CharacterEntity GetCurrentCharacter()
        {
            // Slot -1 is what playerManager is asked for. Everything here that needs the active
            // character goes through this call.
            return playerManager.GetSlot(-1);
        }

		public override void Update()
		{
			base.Update();

			if( battleTimeout > 0.0f )
			{
				battleTimeout -= Time.deltaTime;
			}

			// Fog is cleared only when the transform changed and a fog texture exists. The radius
			// comes from the character config, or 10 if unset.
			if( transform.hasChanged && (UIWarFog.texture != null) )
			{
				if( tFog.Tick( Time.deltaTime ) )
				{
					UIWarFog.ClearSpot( transform.position.x, transform.position.z, GetCurrentCharacter().config.GetFloat( "minimap_open_radius", 10.0f ) );
				}
			}

			WatchBiomsAround();
		}

		public override void LateUpdate()
		{
			base.LateUpdate();

		 	dofTransform.position = cachedTransform.position + Vector3.up * dofHeight;
		}
		
		/// <summary>
		/// Skips empty slots and the current slot, so only inactive characters see the damage.
		/// </summary>
		public void PassPreReceiveInactive( Damage damage )
    	{
    		var characters = playerManager.GetAllSlots();
    		
    		for( var idx = 0; idx < characters.Length; ++idx )
    		{
    			if( characters[ idx ] != null && (playerManager.GetCurrentSlotId() != idx) )
    			{
    				characters[ idx ].GetComponent<DamageEffectProcessor>().PassPreReceiveInactive( damage );
    			}
    		}
    	}

    	public void PassReceiveInactive( Damage damage )
    	{
    		var characters = playerManager.GetAllSlots();
    		
    		for( var idx = 0; idx < characters.Length; ++idx )
    		{
    			if( characters[ idx ] != null && (playerManager.GetCurrentSlotId() != idx) )
    			{
    				characters[ idx ].GetComponent<DamageEffectProcessor>().PassReceiveInactive( damage );
    			}
    		}
    	}
		
		public void PassPreSendInactive( Damage damage )
    	{
    		var characters = playerManager.GetAllSlots();
    		
    		for( var idx = 0; idx < characters.Length; ++idx )
    		{
    			if( characters[ idx ] != null && (playerManager.GetCurrentSlotId() != idx) )
    			{
    				characters[ idx ].GetComponent<DamageEffectProcessor>().PassPreSendInactive( damage );
    			}
    		}
    	}

    	public void PassSendInactive( Damage damage )
    	{
    		var characters = playerManager.GetAllSlots();
    		
    		for( var idx = 0; idx < characters.Length; ++idx )
    		{
    			if( characters[ idx ] != null && (playerManager.GetCurrentSlotId() != idx) )
    			{
    				characters[ idx ].GetComponent<DamageEffectProcessor>().PassSendInactive( damage );
    			}
    		}
    	}
		
		public void Teleport( Vector3 position )
		{
			// The character and the root are moved together, then the stream controller is told so
			// world streaming follows the jump.
			GetCurrentCharacter().transform.position = position;
			transform.position = position;
			GameController.instance.streamController.TeleportTargetTransform(transform, position.x, position.y, position.z);
		}
		
		void WatchBiomsAround()
		{
			if (timeoutLandScanning > 0)
			{
				timeoutLandScanning -= Time.deltaTime;
				return;
			}

			var x = cachedTransform.position.x;
			var z = cachedTransform.position.z;

			// Lookups are throttled to one every 0.3 seconds. Between them the method only counts
			// down.
			timeoutLandScanning = 0.3f;

			var room = GameController.instance.worldFacade.roomDistribution.GetRoom( x, z );

			if (room != null)
			{
				var roomName = room.GetName();

				// currentRoom is updated only when the event has subscribers. Without listeners,
				// no ON_ROOM_CHANGED event or audio switch is sent.
				if (OnRoomChanged != null && roomName != currentRoom)
				{
					currentRoom = roomName;
					OnRoomChanged(currentRoom);

					GlobalEvents.Execute("ON_ROOM_CHANGED", room);

					// The biome switch is set both on this transform's audio and through
					// AudioHelper.
					transform.AudioSetSwitch("CurrentBiom", room.GetGroup());
					AudioHelper.SetSwitch("CurrentBiom", room.GetGroup());
				}
			}
        }

		internal string GetRoomGroup()
        {
            var x = cachedTransform.position.x;
            var z = cachedTransform.position.z;

            var room = GameController.instance.worldFacade.roomDistribution.GetRoom(x, z);

            // Returns null when no room covers the player's x and z.
            if (room != null)
                return room.GetGroup();

            return null;
        }
    }
}
