/*
 * Turns each scatter record from the world generator into a SpaceStorage entity description. Each
 * one goes either to the global object service or to the stream controller, and minimap icons and
 * pools are prepared along the way. Records whose prefab has a require type are fully processed.
 * Records without one are only checked for the character and base placeholders. Loaded classes are
 * cached by type name so each is resolved once. The pooler, stream controller, UI window service
 * and world facade must already exist, and the task finishes in one Tick.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using SydaVio.WorldGenerator.Utils;
using SydaVio.Zentevel.WorldStream;
using SydaVio.UI;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Helpers;
using SydaVio.WorldGenerator;
using SydaVio.Services;
using SydaVio.Main.Services;

namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadFinalizeScattering : BaseLoaderTask
    {
        public override int Tick()
        {
	        UIMap map = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>();
            var objects = GameController.instance.worldFacade.scatterGenerator.GetAllDatas();
            Debug.Log("Scattering: " + objects.Length);
	        IniDataAcessor poiConfig = ConfigDatabase.instance.GetTable("poi");
			// Caches type names to classes. A null result from LoadClass is cached too, and it
			// still leads to the exception below.
			Dictionary<string, Type> types = new Dictionary<string, Type>();
			
            for(int i = 0; i < objects.Length; i++)
            {
                var obj = objects[i];

                string type = GameController.instance.database.GetTable("prefabs").GetString(obj.id, "require", "");
                
                if(!string.IsNullOrEmpty(type))
                {
	                if(types.ContainsKey(type) == false)
					{
						types.Add(type, CodeLoader.instance.LoadClass(type));
					}
					
					Type t = types[type];
					
					if(t != null)
					{
						// The record's 2D position holds world x and z, so position.y is used as
						// the z coordinate.
						float height = GameController.instance.worldFacade.GetHeight(obj.position.x, obj.position.y);
						float yOffset = 0;
		
						Vector3 pos = new Vector3(obj.position.x, height + yOffset, obj.position.y);
		
						// With a yoffset entry, the height becomes a fixed 50 plus that offset
						// instead of the terrain height. For example, 2.5 gives y = 52.5.
						// float.Parse throws if the text is not a number.
						if(obj.data.ContainsKey("yoffset"))
						{
							yOffset = float.Parse(obj.data["yoffset"] as string);
							pos.y = 50 + yOffset;
						}
						
						SpaceStorage storage = new SpaceStorage();
						
						var idConfig = ConfigDatabase.instance.GetSection("prefabs", obj.id);
						
				        string req = "";
			
				        // Base tags come from the table and section named by configTable and
				        // configSection, with the section defaulting to the object id. Tags are
				        // lowercased, trimmed and emptied entries dropped, so "Fire, Wood,"
				        // becomes fire and wood.
				        if(idConfig != null)
				        {
					        string cfgTable = idConfig.GetString("configTable", "");
					        string cfgSection = idConfig.GetString("configSection", obj.id);
			
					        var cSection = ConfigDatabase.instance.GetSection(cfgTable, cfgSection);
			
					        if(cSection == null)
					        {
						        storage.SetObject("tags", new string[] { });
					        }
					        else
					        {
						        storage.SetObject("tags", cSection.GetString("tags", "").ToLower().Split(',').Select(x => x.Trim()).Where(x => string.IsNullOrEmpty(x) == false).ToArray());
					        }
					
					        req = idConfig.GetString("require", "");
				        }
				        else
				        {
					        storage.SetObject("tags", new string[] { });
				        }

				        // Tags on the record are placed before the config tags, and duplicates are
				        // kept. Record "Boss" plus config "fire" gives boss, fire.
				        if(obj.data.ContainsKey("tags"))
				        {
					        string tags = obj.data["tags"] as string;
					        string[] newTags = tags.ToLower().Split(',').Select(x => x.Trim()).Where(x => string.IsNullOrEmpty(x) == false).ToArray();
					        newTags = newTags.Concat(storage.GetObject("tags") as string[]).ToArray();
					        storage.SetObject("tags", newTags);
				        }
		
						// The stream controller's load callback rebuilds through EntityFactory
						// only those storages whose isLua flag is true.
						storage.SetBool("isLua", true);
						storage.SetPosition(pos);
						storage.SetString("type", obj.id);
						storage.SetObject("scatterData", obj.data);
						
						// Rotation is stored only when it is non-zero.
						if(obj.rotation != Vector3.zero)
						{
							storage.SetRotation(obj.rotation);
						}

                        // A GUID supplied by the record keeps the object's identity fixed.
                        // Otherwise a new one is made on every run.
                        string guid = Guid.NewGuid().ToString();
		
						if(obj.data.ContainsKey("GUID"))
						{
							guid = obj.data["GUID"] as string;
						}
						
						storage.SetString("GUID", guid);
		
						// An icon given by the record is always added. Its layer, scaled and
						// mapStick values use TryParse, so unreadable values become 0 or false.
						if(obj.data.ContainsKey("minimapicon"))
						{
							string minimapicon = obj.data["minimapicon"] as string;
							
							int minimapiconLayer = 0;
							int.TryParse(obj.data["minimapiconLayer"] as string, out minimapiconLayer);
							
							bool scaled = false;
			                bool.TryParse(obj.data["scaled"] as string, out scaled);
			
							bool mapStick = false;
			                bool.TryParse(obj.data["mapStick"] as string, out mapStick);
				
							map.AddContentFull(obj.id, obj.GetPosition(), guid, minimapicon, minimapiconLayer, scaled, mapStick);
						}
						else
						{
							// Without a record icon, the prefab's minimapicon is used and added
							// only when MathfHelper.Chance passes with minimapChance (default 10).
							// Entities whose require is EnemyEntity skip the chance roll and
							// appear only if the record has storylines or a GUID.
							string minimapicon = GameController.instance.database.GetTable("prefabs").GetString(obj.id, "minimapicon", "");
							
							if(minimapicon != "")
							{
								bool chance = MathfHelper.Chance(GameController.instance.database.GetTable("prefabs").GetInt(obj.id, "minimapChance", 10));

								if(req == "SydaVio.Entities.Enemies.EnemyEntity")
								{
									chance = obj.data.ContainsKey("storylines") || obj.data.ContainsKey("GUID");
								}
								
								if(chance)
								{
									map.AddContentFromConfig(obj.id, obj.GetPosition(), guid.ToString());
								}
							}
					    }
						
						// A global entry sends the storage to GlobalObjectService instead of chunk
						// streaming.
						if(obj.data.ContainsKey("global"))
						{
							GameController.Service<GlobalObjectService>().RegisterObject(storage);
						}
						else
						{
							GameController.instance.streamController.RegisterStorage(storage);
						}

						float radius = poiConfig.GetFloat(obj.id, "radius", 0f);
						
						GameController.instance.pooler.LazyInit(obj.id);
					}
					else
					{
						// A require type that CodeLoader could not load stops the whole task.
						throw new Exception("Error type: " + type);
					}
                }
                else if(obj.id == "CHARACTER_PLACEHOLDER")
                {
                    GameController.instance.worldFacade.characterPosition = obj.GetPosition();
                }
                else if(obj.id == "BASE_PLACEHOLDER")
                {
                    GameController.instance.worldFacade.basePlaceHolder = obj.GetPosition();
                    GameController.instance.worldFacade.baseIconGUID = Guid.NewGuid().ToString();
                }
            }
			
			return 100;
        }
    }
}
