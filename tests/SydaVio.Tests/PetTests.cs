using System;
using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Pets;
using SydaVio.Entities.QuestEntity;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Services;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // Pets and dronts as a new game holds them: the dront hollow's daemons' dront and mech dront, the dront of the start
    // inventory's collar, the outpost's pet that joins the hero (TogglePetAction).
    public class PetTests
    {
        const string Hero = "UI/Canvas/inventory-window/";

        /// <summary>
        /// The character currently played, which need not be the hero on foot.
        /// </summary>
        static GameEntity Character { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }
        static HealthComponent HeroHp { get { return Character.GetComponent<HealthComponent>(); } }
        static InventoryService Inventory { get { return GameController.Service<InventoryService>(); } }

        static void Place(Vector3 p)
        {
            // Only x and z are kept from the given point; y is set to the ground height so he
            // stands on it.
            p.y = GameController.instance.worldFacade.GetHeight(p);
            Character.transform.position = p;
        }

        // A new game; the hero goes to the room (as a walk brings him) and the first entity of the type there loads.
        static T Meet<T>(string room, string type) where T : GameEntity
        {
            World.NewGame();
            // First throws if the world holds no room of that name; the room point's (x, y) is the
            // world's (x, z).
            Vector2 at = GameController.instance.worldFacade.roomDistribution.GetRoomPoints().First(p => p.m_Room.GetName() == room).GetPosition();
            Place(new Vector3(at.x, 0, at.y));
            T found = null;
            // Assigned inside the condition so the entity found is returned; only an enabled one
            // counts.
            World.RunUntil(() => (found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(e => e.name == type && e.isEnabled)) != null, 300);
            Assert.NotNull(found);
            return found;
        }

        static void ClearAround(Vector3 at, GameEntity keep)
        {
            // Every other enabled enemy within 25 units is removed, so only the one kept can act
            // on the hero.
            foreach (var e in UnityEngine.Object.FindObjectsOfType<EnemyEntity>().Where(e => e != keep && e.isEnabled && (e.transform.position - at).magnitude < 25))
                EntityFactory.Destroy(e);
        }


        // The daemons' dront: the hero who comes near is noticed (its Alert, AI_ScanAlertTarget), then bitten; it dies
        // under his blows.
        [Fact]
        public void DaemonsDrontNoticesTheHeroBitesHimAndDies()
        {
            var dront = Meet<EnemyEntity>("dront_hollow", "DaemonsDrontEntity");
            ClearAround(dront.transform.position, dront);
            // 5 units away: near enough to be noticed.
            Place(dront.transform.position + new Vector3(5, 0, 0));
            var animator = dront.GetComponent<Animator>();
            Assert.True(World.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("Alert"), 120));
            float start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900));

            // 1.5 units away and facing it, so every swing reaches it.
            Place(dront.transform.position + new Vector3(1.5f, 0, 0));
            Character.transform.rotation = Quaternion.LookRotation(dront.transform.position - Character.transform.position);
            for (int i = 0; i < 400 && !dront.isDeath; i++)
            {
                // Healed every step so the hero outlives the fight; the loop gives up after 400
                // steps.
                HeroHp.SetNewAmount(HeroHp.MaxAmount);
                // The attack's hit is triggered directly, without the animation or an input.
                Character.GetComponent<WeaponManager>().GetCurrent().OnAnimationAttack(0);
                Engine.Step();
            }
            Assert.True(dront.isDeath);
        }

        // The collar of the start inventory offers "Wear" only with a bait (a spider's fang, the spiders' loot); worn, it
        // is a tame dront, set up beside the hero ("Setup"). The dront follows him, bites the daemons' dront that comes
        // at him, and E takes it back into the bag.
        [Fact]
        public void TheCollarWornWithAFangGivesADrontThatFollowsFightsAndIsTakenBack()
        {
            var enemy = Meet<EnemyEntity>("dront_hollow", "DaemonsDrontEntity");
            ClearAround(enemy.transform.position, enemy);
            // 18 units away, far enough that the enemy does not come at him while the menus are
            // used.
            Place(enemy.transform.position + new Vector3(18, 0, 0));
            int exceptions = Engine.exceptionCount;
            Program.Execute("press Tab");
            World.RightClick(World.SlotOf("dront_collar"));
            // Without a fang the collar's menu must offer no Wear entry.
            Assert.DoesNotContain(": Wear", Program.Texts());
            Program.Execute("press Escape");
            Program.Run(2);

            Inventory.AddItem("spider_fang", 1, null);
            Program.Execute("press Tab");
            World.RightClick(World.SlotOf("dront_collar"));
            Assert.Contains(Hero + "menu-window/contents/item1: Wear Spider fang", Program.Texts());
            Program.Click(Hero + "menu-window/contents/item1");
            // Both are used up: a sum of 0 means neither is left in the bag.
            Assert.Equal(0, Inventory.GetItemCount("dront_collar") + Inventory.GetItemCount("spider_fang"));
            World.RightClick(World.SlotOf("dront_pet"));
            Assert.Contains(Hero + "menu-window/contents/item1: Setup", Program.Texts());
            Program.Click(Hero + "menu-window/contents/item1");
            Assert.Equal(0, Inventory.GetItemCount("dront_pet"));
            Program.Click(Hero + "content-buttons/button2");

            DrontPetEntity pet = null;
            Assert.True(World.RunUntil(() => (pet = UnityEngine.Object.FindObjectsOfType<DrontPetEntity>().FirstOrDefault(e => e.isEnabled)) != null, 60));
            // Moved 12 units off; the pet must come back within 8.
            Place(Character.transform.position + new Vector3(0, 0, 12));
            Assert.True(World.RunUntil(() => pet.GetSimpleDistance(Character.gameObject) < 8, 600));

            Place(enemy.transform.position + new Vector3(6, 0, 0));
            float start = enemy.healthComponent.Amount;
            // The hero is healed on each step, so only the enemy's health can decide the wait.
            Assert.True(World.RunUntil(() => { HeroHp.SetNewAmount(HeroHp.MaxAmount); return enemy.healthComponent.Amount < start; }, 1800));
            Assert.Same(enemy, pet.GetPriorityEnemy());

            // Removed so that E picks the pet and nothing else.
            EntityFactory.Destroy(enemy);
            World.WalkUpTo(Character.transform, pet.transform);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => Inventory.GetItemCount("dront_pet") == 1, 300));
            // Taken back means disabled or gone from the scene.
            Assert.False(pet.isEnabled && UnityEngine.Object.FindObjectsOfType<DrontPetEntity>().Contains(pet));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The lost mech dront of the dront hollow wanders and beeps ("Beep!" over it, every 5 s); E between its beeps takes
        // it into the bag as the quest item mech_dront.
        [Fact]
        public void MechDrontWandersBeepsAndIsTakenWithE()
        {
            var dront = Meet<MechDrontEntity>("dront_hollow", "MechDrontEntity");
            ClearAround(dront.transform.position, dront);
            Place(dront.transform.position + new Vector3(0, 0, 12));
            var texts = GameController.Service<TextOverCharacterService>();
            Vector3 start = dront.transform.position;
            // The beep text must appear within 400 steps.
            Assert.True(World.RunUntil(() => texts.IsHaveForEntity(dront), 400));
            Assert.True(World.RunUntil(() => (dront.transform.position - start).magnitude > 0.5f, 1200));

            // E is pressed only after the beep text has gone, between two beeps.
            Assert.True(World.RunUntil(() => !texts.IsHaveForEntity(dront), 400));
            World.WalkUpTo(Character.transform, dront.transform);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => Inventory.GetItemCount("mech_dront") == 1, 300));
        }

        // The outpost's pet waits at its place (the room's behaviour for it) for the hero, who comes up to it and takes it
        // along (its script's TogglePetAction); it follows him then. Gone to the farthest room of the valley (not the start
        // or camp room, whose people E would talk to), he finds it brought beside him, also in the saved world continued.
        // There E takes it into the bag (simple_pet).
        [Fact]
        public void OutpostPetJoinsTheHeroWhoComesUpToItAndIsBroughtAfterHim()
        {
            var pet = Meet<SimplePetEntity>("outpost", "SimplePetEntity");
            // The waiting pet's GUID; the one that follows is told apart by a different GUID.
            Assert.Equal("outpost_pet", pet.GUID);
            int exceptions = Engine.exceptionCount;
            ClearAround(pet.transform.position, pet);
            Vector3 waits = pet.transform.position;
            Program.Run(300);
            // 300 steps without moving more than 1 unit.
            Assert.True((pet.transform.position - waits).magnitude < 1, "the pet left its place for " + pet.transform.position);
            World.WalkUpTo(Character.transform, pet.transform);
            SimplePetEntity taken = null;
            Assert.True(World.RunUntil(() => (taken = UnityEngine.Object.FindObjectsOfType<SimplePetEntity>().FirstOrDefault(e => e.isEnabled && e.GUID != "outpost_pet")) != null, 300));
            // 15 units off; it must come within 6.
            Place(Character.transform.position + new Vector3(15, 0, 0));
            Assert.True(World.RunUntil(() => taken.GetSimpleDistance(Character.gameObject) < 6, 600));

            Vector3 outpost = Character.transform.position;
            // Ordered by negative distance, so First is the farthest room except the start and the
            // camp.
            Vector2 far = GameController.instance.worldFacade.roomDistribution.GetRoomPoints().Where(p => p.m_Room.GetName() != "start" && p.m_Room.GetName() != "camp").Select(p => p.GetPosition()).OrderBy(p => -(p - new Vector2(outpost.x, outpost.z)).magnitude).First();
            Place(new Vector3(far.x, 0, far.y));
            // More than 60 units, so the pet cannot simply have followed on foot.
            Assert.True((Character.transform.position - outpost).magnitude > 60);
            SimplePetEntity joined = null;
            Assert.True(World.RunUntil(() => (joined = UnityEngine.Object.FindObjectsOfType<SimplePetEntity>().FirstOrDefault(e => e.isEnabled && e.GetSimpleDistance(Character.gameObject) < 15)) != null, 400));

            // Saved (pause menu, Exit to menu) and continued with Play: the service brings it back with the world.
            World.SaveAndContinue();
            Assert.True(World.RunUntil(() => (joined = UnityEngine.Object.FindObjectsOfType<SimplePetEntity>().FirstOrDefault(e => e.isEnabled && e.GetSimpleDistance(Character.gameObject) < 15)) != null, 600));

            ClearAround(joined.transform.position, joined);
            World.WalkUpTo(Character.transform, joined.transform);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => Inventory.GetItemCount("simple_pet") == 1, 300));
            // 300 more steps after it is taken, so exceptions that come late are also counted.
            Program.Run(300);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
