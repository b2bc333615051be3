/*
 * Creates the player in one Tick: a Player GameObject with a PlayerEntity, plus CameraEntity and
 * CameraDamage on the main camera. With saved player data, it loads the player and places it at
 * the saved position or at the world's spawn point. Without saved data, it places a new player at
 * the spawn point, creates a Hero slot, loads the inventory preset and sets slot 0's health. Both
 * paths then add path and player icons to the hero map.
 */
using UnityEngine;
using SydaVio.Helpers;
using SydaVio.Components.Character;
using SydaVio.Components;
using SydaVio.Entities;
using SydaVio.Services;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using System;
using SydaVio.Entities.Player;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Entities.Camera;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.UI.UISystem.HeroWindow.Contents;

namespace SydaVio.Core.LoaderTasks
{
	public class TaskLoadPlayer : BaseLoaderTask
	{
		public override int Tick()
		{
			Camera.main.gameObject.AddComponent<CameraDamage>();
			GameObject playerEntityPrefab = new GameObject("Player");
			GameController.instance.playerEntity = playerEntityPrefab.AddComponent<PlayerEntity>();
			CameraEntity cameraEntity = Camera.main.gameObject.AddComponent<CameraEntity>();


			if (GameController.instance.worldSaveData.playerData != null)
			{
				// Loads from the "player" entry of the saved player data.
				GameController.instance.playerEntity.Load(GameController.instance.worldSaveData.playerData["player"] as SpaceStorage);
				if (GameController.instance.worldSaveData.worldData != null)
				{
					// The saved position is a string converted into a Vector3. Worlds saved
					// without it fall back to the spawn point.
					if (GameController.instance.worldSaveData.worldData.Contains("playerPosition"))
					{
						GameController.instance.playerEntity.transform.position = Vector3Extensions.GetFromString((string)GameController.instance.worldSaveData.worldData["playerPosition"]);
					}
					else
					{
						// The 2D spawn point holds x and z, so (120, 340) becomes (120, terrain
						// height at 120/340, 340).
						Vector2 character_position = GameController.instance.worldFacade.GetCharacterPosition();
						GameController.instance.playerEntity.transform.position = new Vector3(character_position.x, GameController.instance.worldFacade.GetHeight(character_position.x, character_position.y), character_position.y);
					}
				}
				else
				{
					Vector2 character_position = GameController.instance.worldFacade.GetCharacterPosition();
					GameController.instance.playerEntity.transform.position = new Vector3(character_position.x, GameController.instance.worldFacade.GetHeight(character_position.x, character_position.y), character_position.y);
				}
				

				// The current character, if there is one, is moved onto the loaded player
				// position.
				if (GameController.instance.playerEntity.GetCurrentCharacter() != null)
					GameController.instance.playerEntity.GetCurrentCharacter().transform.position = GameController.instance.playerEntity.transform.position;
			}
			else
			{
				Vector2 character_position = GameController.instance.worldFacade.GetCharacterPosition();
				playerEntityPrefab.transform.position = new Vector3(character_position.x, GameController.instance.worldFacade.GetHeight(character_position.x, character_position.y), character_position.y);
				// Only a new player gets a home position, which is set to the spawn point.
				GameController.instance.playerEntity.homePosition = playerEntityPrefab.transform.position;

				// Relies on a PlayerManager already being on the Player object.
				int characterSlot = playerEntityPrefab.GetComponent<PlayerManager>().CreateSlot("Hero", true);
				
				CharacterEntity character = playerEntityPrefab.GetComponent<PlayerManager>().GetSlot(characterSlot);
				LoadInventoryPreset();
				// Starting health of 50 goes to slot 0, the same slot TaskLoadFinalize gives the
				// starting tools.
				playerEntityPrefab.GetComponent<PlayerManager>().GetSlot(0).GetComponent<HealthComponent>().SetNewAmount(50);

			}
            GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>().AddContent("path", new UIMapPathIcon(), 0, true);
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>().AddContent("player", new UIMapContentPlayerIcon(), 0, true);

			return 100;
		}

		public void LoadInventoryPreset()
		{
			GameController.Service<InventoryService>().LoadPreset("data/config/inventorypreset.xml");
		}
	}
}
