using System.Linq;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Constructions;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.Services.Base;
using SydaVio.UI.UISystem.BaseWindow;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The base south of the landing place (rooms/start.xml, rooms/base_template.xml, base.xml), the building brush,
    // the global map at the repaired main building, dungeons and portals, played with keys, mouse and frames.
    public class BaseAndTravelTests
    {
        static InventoryService Inventory { get { return GameController.Service<InventoryService>(); } }

        static Transform Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter().transform; } }

        internal static Vector3 BasePlace
        {
            get
            {
                Vector2 b = GameController.instance.worldFacade.basePlaceHolder;
                // basePlaceHolder is a 2D point whose y is the world z. The height is read from
                // the terrain at (x, z), so a holder of (10, -20) gives (10, height, -20).
                return new Vector3(b.x, GameController.instance.worldFacade.GetHeight(b.x, b.y), b.y);
            }
        }

        // Walks the hero with the move keys (relative to the camera) until he is within `near` of the target.
        internal static void WalkTo(Vector3 target, float near)
        {
            string held = null;
            for (int i = 0; i < 3000; i++)
            {
                Vector3 d = target - Hero.position;
                // Height is ignored so that a slope between hero and target doesn't count as
                // distance.
                d.y = 0f;
                if (d.magnitude <= near) break;
                Vector3 forward = Vector3.forward.RotateAroundY(CameraEntity.current.angle);
                // This is forward turned a quarter to the right seen from above: forward (0,0,1)
                // gives right (1,0,0). Working in camera-relative axes makes the keys steer
                // correctly whatever the camera angle.
                Vector3 right = new Vector3(forward.z, 0f, -forward.x);
                float f = Vector3.Dot(d, forward), r = Vector3.Dot(d, right);
                // Only one key is pressed at a time, for whichever camera axis the distance leans
                // on more. A tie goes to W/S. For example, forward 3 and right -4 gives "A".
                string key = Mathf.Abs(f) >= Mathf.Abs(r) ? (f > 0 ? "W" : "S") : (r > 0 ? "D" : "A");
                // Key events are sent only when the key changes, and the old key is released
                // before the new one goes down, so two move keys are never held together.
                if (key != held)
                {
                    if (held != null) Program.Execute("key " + held + " up");
                    Program.Execute("key " + key + " down");
                    held = key;
                }
                Program.Run(1);
            }
            if (held != null) Program.Execute("key " + held + " up");
            // The hero gets five frames to come to rest after the key is released. The check below
            // allows 0.5 beyond `near` for that slide.
            Program.Run(5);
            Vector3 left = target - Hero.position;
            left.y = 0f;
            Assert.True(left.magnitude <= near + 0.5f, "the hero stopped " + left.magnitude + " from " + target);
        }

        static void MouseOver(Vector3 world)
        {
            Vector3 s = Camera.main.WorldToScreenPoint(world);
            // Invariant culture keeps the decimal point a dot in the command text under any
            // locale.
            Program.Execute("mouse " + s.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + s.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // At the base the camp skill (R) opens the base window; its build key (4) builds (or upgrades) what it selects
        // (the rows of base.xml's items: Down arrow moves on from the row selected last).
        static void BuildAtTheBase(int down = 0)
        {
            var slot = GameController.Service<SpellSystemService>().GetSpellSlot(2);
            Assert.Equal("HeroCampSpell", slot.spell);
            // The camp skill must be Ready before R is pressed. The wait's result is not asserted:
            // if the slot never gets ready, the window check below fails instead.
            World.RunUntil(() => slot.mode == SpellSlot.SpellMode.Ready, 2000);
            Program.Execute("press R");
            var baseWindow = GameController.Service<UIWindowServices>().GetWindow<UIBaseWindow>();
            Assert.True(baseWindow.gameObject.activeSelf);
            for (int i = 0; i < down; i++) Program.Execute("press DownArrow");
            Program.Execute("press Alpha4");
            // The build must have handed input back to the base window's layer before Escape is
            // pressed. Otherwise Escape would not be the key that closes the window.
            Assert.True(World.RunUntil(() => GameController.instance.inputService.CheckLayer(UIBaseWindow.inputlayer), 1000));
            Program.Execute("press Escape");
            Assert.False(baseWindow.gameObject.activeSelf);
        }

        internal static MainBuildingEntity BuildMainBuilding()
        {
            // The hero waits 4 to the side of the base place, within 1. The building itself rises
            // on BasePlace (within 0.1, asserted in the brush test).
            WalkTo(BasePlace + Vector3.right * 4f, 1f);
            BuildAtTheBase();
            // Single throws if there is no main building or more than one.
            return GameController.Service<PlayerBaseService>().GetEntitys<MainBuildingEntity>().Single();
        }

        [Fact]
        public void TheBrushRotatesRefusesABadPlaceCancelsAndPlacesACampfireBesideTheMainBuilding()
        {
            World.NewGame();
            int wood = Inventory.GetItemCount("wood");
            MainBuildingEntity main = BuildMainBuilding();
            // The main building costs 2 wood.
            Assert.Equal(wood - 2, Inventory.GetItemCount("wood"));
            Assert.True(Vector3.Distance(main.transform.position, BasePlace) < 0.1f);

            DraftEntity draft = StartBrush();
            // Over the main building the draft locks: the click is refused, no campfire appears
            // and the brush stays open.
            MouseOver(main.transform.position);
            Program.Run(20);
            Program.Execute("button 0 down");
            Program.Execute("button 0 up");
            Assert.True(draft.IsLocked());
            Assert.Empty(Object.FindObjectsOfType<CampFireEntity>());
            Assert.True(draft.gameObject.activeSelf);

            float turned = draft.transform.eulerAngles.y;
            Program.Execute("key Z down");
            Program.Run(30);
            Program.Execute("key Z up");
            Assert.NotEqual(turned, draft.transform.eulerAngles.y);

            // A right click cancels the brush. The draft is hidden and the kit stays in the
            // inventory.
            Program.Execute("button 1 down");
            Program.Execute("button 1 up");
            Assert.False(draft.gameObject.activeSelf);
            Assert.Equal(1, Inventory.GetItemCount("campfire_kit"));

            draft = StartBrush();
            Vector3 free = BasePlace + new Vector3(-5f, 0f, 3f);
            MouseOver(free);
            Program.Execute("key X down");
            Program.Run(30);
            Program.Execute("key X up");
            // The angle is captured after X has turned the draft. The placed fire must keep it to
            // one decimal place.
            turned = draft.transform.eulerAngles.y;
            Assert.False(draft.IsLocked());
            Program.Execute("button 0 down");
            Program.Execute("button 0 up");
            CampFireEntity fire = Object.FindObjectsOfType<CampFireEntity>().Single();
            // Only the horizontal position is compared, because the fire takes its height from the
            // ground.
            Assert.True(Vector3.Distance(new Vector3(free.x, 0f, free.z), new Vector3(fire.transform.position.x, 0f, fire.transform.position.z)) < 0.5f);
            Assert.Equal(turned, fire.transform.eulerAngles.y, 1);
            Assert.Contains(fire, GameController.Service<PlayerBaseService>().GetAllEntities());
            Assert.Equal(0, Inventory.GetItemCount("campfire_kit"));
        }

        // "Homemade" (tag 122_homemade_4) asks for the main building and pays crystals; its upgrade opens worlds 1-3
        // (worldunlock.xml); E repairs it, E again opens the global map. World 3 is refused (the store build is unpaid),
        // world 1 is paid with a crystal and loaded; the portal at its landing place leads back to the valley.
        [Fact]
        public void TheRepairedMainBuildingOpensTheGlobalMapThatTravelsToWorldOneAndRefusesWorldThree()
        {
            World.NewGame();
            var quests = GameController.Service<global::SydaVio.QuestSystem.QuestSystem>();
            WalkTo(BasePlace + Vector3.right * 4f, 1f);
            // The quest appears only once the hero is at the base, within 3000 frames.
            Assert.True(World.RunUntil(() => quests.GetQuestByTag("122_homemade_4") != null, 3000));
            MainBuildingEntity main = BuildMainBuilding();
            var quest = quests.GetQuestByTag("122_homemade_4");
            // Completing the quest pays crystals; 3 are expected afterwards.
            Assert.True(World.RunUntil(() => quest.GetStatus() == global::SydaVio.QuestSystem.Quests.eQuestStatus.COMPLETED && Inventory.GetItemCount("crystal") == 3, 600));
            var profile = GameController.instance.currentProfile;
            Assert.False(profile.IsWorldUnlocked(1));

            // The upgrade costs one crystal (3 → 2) and unlocks worlds 1 and 3.
            BuildAtTheBase();
            Assert.Equal(2, Inventory.GetItemCount("crystal"));
            Assert.True(profile.IsWorldUnlocked(1) && profile.IsWorldUnlocked(3));

            var map = GameController.Service<UIWindowServices>().GetWindow<global::SydaVio.UI.UISystem.GlobalMap.UIGlobalMap>();
            // The first run of E presses repairs the building to level 1 without opening the map.
            // A later run opens it, and no exception may be raised on the way.
            World.PressEUntil(() => main.GetLevel() == 1);
            Assert.False(map.gameObject.activeSelf);
            int exceptions = Engine.exceptionCount;
            World.PressEUntil(() => map.gameObject.activeSelf);
            Assert.Equal(exceptions, Engine.exceptionCount);

            const string worlds = "UI/Canvas/ui-global-map/content/worlds/";
            const string ok = "UI/Canvas/ui-global-map-popup/down/OK";
            var popup = GameController.Service<UIWindowServices>().GetWindowByName("ui-global-map-popup");
            Program.Click(worlds + "world3");
            Assert.True(popup.gameObject.activeSelf);
            // Refused: the popup closes, a "full-version" purchase request is recorded, the world
            // stays "0" and no crystal is spent.
            Program.Click(ok);
            Program.Run(60);
            Assert.False(popup.gameObject.activeSelf);
            Assert.Contains("full-version", Assets.Scripts.DalvetraHelper.DalvetraPurchaseHelper.Instance.requests);
            Assert.Equal("0", GameController.instance.worldLoadInfo.uuid);
            Assert.Equal(2, Inventory.GetItemCount("crystal"));

            Program.Click(worlds + "world1");
            Program.Click(ok);
            // The controller is rebuilt by the load, so instance is checked for null before use.
            // World 1 costs one crystal (2 → 1).
            Assert.True(World.RunUntil(() => GameController.isLoaded && GameController.instance != null && GameController.instance.worldLoadInfo.uuid == "1", 3000));
            Assert.True(World.RunUntil(() => !GameController.isPaused, 1000));
            Assert.Equal(1, Inventory.GetItemCount("crystal"));
            Assert.Equal("data/config/worlds/forest.xml", GameController.instance.worldLoadInfo.xml);

            // Back: the portal at world 1's landing place leads to the valley, whose repaired main building still stands.
            WalkTo(Object.FindObjectsOfType<LatestPortalEntity>().Single().transform.position, 1.5f);
            Program.Execute("press E");
            Assert.True(Loaded("0"));
            Assert.Equal("data/config/worlds/valley.xml", GameController.instance.worldLoadInfo.xml);
            // The building's level survives travel out of the valley and back.
            Assert.Equal(1, GameController.Service<PlayerBaseService>().GetEntitys<MainBuildingEntity>().Single().GetLevel());
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // A grenade put in the campfire built at the base explodes in it (the explosion's effect: FX/environment/boombs).
        [Fact]
        public void AGrenadePutInTheCampfireExplodes()
        {
            World.NewGame();
            WalkTo(BasePlace + Vector3.right * 4f, 1f);
            DraftEntity draft = StartBrush();
            MouseOver(BasePlace + new Vector3(2f, 0f, 2f));
            Program.Run(20);
            Program.Execute("button 0 down");
            Program.Execute("button 0 up");
            CampFireEntity fire = Object.FindObjectsOfType<CampFireEntity>().Single();
            Program.Run(30);
            int errors = Engine.errorCount, exceptions = Engine.exceptionCount, grenades = Inventory.GetItemCount("grenade");

            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameObject.Find("UI/Canvas/inventory-window/chest-window") != null, 120));
            World.FromMenu("grenade", "Put in the fire");
            Assert.Equal(0, Inventory.GetItemCount("grenade"));

            Assert.True(World.RunUntil(() => Object.FindObjectsOfType<Transform>().Any(t => t.name == "FX_MineExplotion"), 600));
            Assert.Equal(exceptions, Engine.exceptionCount);
            Assert.Equal(errors, Engine.errorCount);
        }

        static bool Loaded(string uuid)
        {
            // The unpause wait runs only after the load wait succeeds. The method is false if
            // either times out (3000, then 1000 frames).
            return World.RunUntil(() => GameController.isLoaded && GameController.instance != null && GameController.instance.worldLoadInfo.uuid == uuid, 3000)
                && World.RunUntil(() => !GameController.isPaused, 1000);
        }

        // The cave's entrance in the start room leads into the dungeon world (worlds/dungeons/cave.xml, uuid = the
        // entrance's GUID); its exit leads back to the valley.
        [Fact]
        public void TheCaveEntranceLeadsIntoTheDungeonAndItsExitBack()
        {
            World.NewGame();
            DungeonEnter enter = Object.FindObjectsOfType<DungeonEnter>().Single();
            WalkTo(enter.transform.position, 1.5f);
            Program.Execute("press E");
            Assert.True(Loaded("dungeon_cave"));
            Assert.Equal("data/config/worlds/dungeons/cave.xml", GameController.instance.worldLoadInfo.xml);

            DungeonExit exit = Object.FindObjectsOfType<DungeonExit>().Single();
            WalkTo(exit.transform.position, 1.5f);
            Program.Execute("press E");
            Assert.True(Loaded("0"));
            // After returning there is still exactly one entrance, so the valley is not set up a
            // second time.
            Assert.Single(Object.FindObjectsOfType<DungeonEnter>());
        }

        // The portal of the start room leads to the world registered as "tutorial": the tutorial shows its first text,
        // translated, and its Continue sets out for the demo world.
        [Fact]
        public void ThePortalLeadsIntoTheTutorial()
        {
            World.NewGame();
            var portal = Object.FindObjectsOfType<LatestPortalEntity>().Single();
            WalkTo(portal.transform.position, 1.5f);
            Program.Execute("press E");
            Assert.True(Loaded("tutorial"));
            Assert.True(GameController.Service<TutorialService>().IsAvalible());
            var info = GameController.Service<UIWindowServices>().GetWindow<global::SydaVio.UI.UISystem.Base.UITutorialTextInfo>();
            Assert.True(World.RunUntil(() => info.gameObject.activeSelf, 1000));
            Assert.Equal("Welcome to the training ground. Walk with W, A, S and D; spiders lurk near the landing place.", info.text.text);

            // Its Continue gives the iron and stone mechs and their weapons, and sets out for the demo world
            // (worlds/demo.xml, whose "$wild" room comes from rooms/sequences.xml).
            int exceptions = Engine.exceptionCount;
            Program.Click("UI/Canvas/tutorial-panel/Continue");
            Assert.True(Loaded("Talsacentavr-303"));
            Assert.Equal("data/config/worlds/demo.xml", GameController.instance.worldLoadInfo.xml);
            var slots = GameController.instance.playerEntity.GetComponent<global::SydaVio.Components.Character.PlayerManager>().GetActiveSlots(false);
            Assert.Contains(slots, c => c.name == "IronMech_1");
            Assert.Contains(slots, c => c.name == "StoneMech_1");
            Assert.Equal(1, Inventory.GetItemCount("StoneMech_1_Molot"));
            // The demo world is laid out in two room points.
            Assert.Equal(2, GameController.instance.worldFacade.roomDistribution.GetRoomPoints().Length);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The base window's rows after the main building (base.xml): the building stands on its place (base_template.xml).
        internal static T BuildAtTheBase<T>(int down) where T : GameEntity
        {
            // Every building in these rows costs 2 wood. `down` counts Down presses from the row
            // selected last: in a new game 1 reaches the weapon maker and 3 the garage. Right
            // after the weapon maker, 1 more reaches the alchemical machine.
            WalkTo(BasePlace + Vector3.right * 4f, 1f);
            int wood = Inventory.GetItemCount("wood");
            BuildAtTheBase(down);
            Assert.Equal(wood - 2, Inventory.GetItemCount("wood"));
            return GameController.Service<PlayerBaseService>().GetEntitys<T>().Single();
        }

        const string CampTabs = "UI/Canvas/camp-window/header/tabs/tab-container/";

        // The weapon maker: E at it opens the camp window on its weaponmaker tab, whose recipe (craft.ini owner
        // weaponmaker, the wooden mech's sword) 4 crafts.
        [Fact]
        public void TheWeaponMakerCraftsItsRecipeInTheWeaponmakerTab()
        {
            World.NewGame();
            WeaponMakerEntity maker = BuildAtTheBase<WeaponMakerEntity>(1);
            int wood = Inventory.GetItemCount("wood");
            WalkTo(maker.transform.position, 2f);
            World.PressEUntil(() => GameObject.Find("UI/Canvas/camp-window") != null);
            Assert.NotNull(GameObject.Find(CampTabs + "weaponmaker"));
            Assert.Null(GameObject.Find(CampTabs + "alchemy"));
            Assert.Contains(": Wooden sword [", Program.Texts());
            Program.Execute("press Alpha4");
            Assert.Equal(1, Inventory.GetItemCount("WoodMech_1_Sword"));
            // The sword costs 2 wood.
            Assert.Equal(wood - 2, Inventory.GetItemCount("wood"));
        }

        // The alchemical machine (a CraftBuildingEntity, not interactable) adds the alchemy tab to the camp window that the
        // weapon maker opens: there its recipe (craft.ini owner alchemy) is crafted.
        [Fact]
        public void TheAlchemicalMachineAddsTheAlchemyTabWhereItsRecipeIsCrafted()
        {
            World.NewGame();
            WeaponMakerEntity maker = BuildAtTheBase<WeaponMakerEntity>(1);
            Assert.Equal("AlchemicalMachineEntity", BuildAtTheBase<CraftBuildingEntity>(1).name);
            // Two fangs and a stone are added. The elixir consumes both fangs (none are left
            // afterwards).
            Inventory.AddItem("spider_fang", 2);
            Inventory.AddItem("stone", 1);
            int elixirs = Inventory.GetItemCount("elixir_regeneration");
            WalkTo(maker.transform.position, 2f);
            World.PressEUntil(() => GameObject.Find("UI/Canvas/camp-window") != null);
            Program.Click(CampTabs + "alchemy");
            Assert.DoesNotContain(": Wooden sword [", Program.Texts());
            Program.Execute("press Alpha4");
            Assert.Equal(elixirs + 1, Inventory.GetItemCount("elixir_regeneration"));
            Assert.Equal(0, Inventory.GetItemCount("spider_fang"));
        }

        // The garage: E on foot at the empty garage opens its window; a slot's row parks that slot's mech in the garage,
        // the row of the emptied slot takes it out again.
        [Fact]
        public void TheGarageParksAMechAndReturnsIt()
        {
            World.NewGame();
            GarageEntity garage = BuildAtTheBase<GarageEntity>(3);
            var craft = GameController.Service<global::SydaVio.Services.Craft.CraftService>();
            // The mech is crafted straight into slot 1, without the camp window.
            Assert.True(craft.Craft(craft.FindRecipe("WoodMech_1")));
            var players = GameController.instance.playerEntity.GetComponent<global::SydaVio.Components.Character.PlayerManager>();
            var mech = players.GetSlot(1);
            WalkTo(garage.transform.position, 2f);
            World.PressEUntil(() => GameObject.Find("UI/Canvas/garage-window") != null);
            const string slot1 = "UI/Canvas/garage-window/MenuGarage/AnyAction/Item(Clone)";
            Assert.Contains(slot1 + "/Text: 1. WoodMech_1", Program.Texts());
            Program.Click(slot1);
            // One click on a slot's row moves the mech into the garage and empties the slot. The
            // same row then reads "Empty slot", and clicking it moves the mech back.
            Assert.Same(mech, garage.mech);
            Assert.Null(players.GetSlot(1));
            Assert.Contains(slot1 + "/Text: 1. Empty slot", Program.Texts());
            Program.Click(slot1);
            Assert.Null(garage.mech);
            Assert.Same(mech, players.GetSlot(1));
            Program.Click("UI/Canvas/garage-window/content-buttons/CloseButton");
            Assert.Null(GameObject.Find("UI/Canvas/garage-window"));
        }

        // The kit's "Build" in the inventory's item menu (a right click on its slot) starts the brush with the draft.
        static DraftEntity StartBrush()
        {
            Program.Execute("press I");
            const string hero = "UI/Canvas/inventory-window/";
            // This is the first stack of kits with a count above zero. When there is none, the
            // index is -1 and GetChild fails.
            int i = System.Array.FindIndex(Inventory.grids["inventory"].GetItems(), it => it != null && it.Name == "campfire_kit" && it.Count > 0);
            var rt = (RectTransform)GameObject.Find(hero + "inventory-contents/right/mech-info/inventory-grid/inventory").transform.GetChild(i);
            // rect.x and rect.y are the lower-left corner relative to the pivot, so adding half
            // the size lands on the slot's centre. TransformPoint turns that into the world
            // position the mouse is set to.
            Input.mousePosition = rt.TransformPoint(new Vector3(rt.rect.x + rt.rect.width / 2f, rt.rect.y + rt.rect.height / 2f, 0f));
            Program.Execute("button 1 down");
            Program.Execute("button 1 up");
            Assert.Contains(hero + "menu-window/contents/item1: Build", Program.Texts());
            Program.Click(hero + "menu-window/contents/item1");
            Program.Run(2);
            // Cancelled drafts stay in the scene hidden, so only the active one is taken. Single
            // throws if no draft, or more than one, is active.
            return Object.FindObjectsOfType<DraftEntity>().Single(d => d.gameObject.activeSelf);
        }
    }
}
