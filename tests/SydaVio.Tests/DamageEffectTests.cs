using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions.Components.Inventory;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    public class DamageEffectTests
    {
        // The elixir's "Drink" in the bag (items.ini: effect = elixir_regeneration) hangs the damageeffects effect
        // on the hero: SetHpPerSecond, +5 hp every second for its 10 s timeout, then the effect is gone; the elixir is used up.
        [Fact]
        public void RegenerationElixirHealsTheHeroEverySecondUntilItsTimeout()
        {
            World.NewGame();
            World.RunUntil(() => !GameController.isPaused, 300);
            GameEntity hero = GameController.instance.playerEntity.GetCurrentCharacter();
            HealthComponent health = hero.GetComponent<HealthComponent>();
            DamageEffectProcessor effects = hero.GetComponent<DamageEffectProcessor>();
            InventoryService bag = GameController.Service<InventoryService>();
            health.Decrease(health.Amount - 20f);
            bag.AddItem("elixir_regeneration", 1);
            int elixirs = bag.GetItemCount("elixir_regeneration");

            World.FromMenu("elixir_regeneration", "Drink");
            Assert.Equal(elixirs - 1, bag.GetItemCount("elixir_regeneration"));
            Assert.Contains("positive", effects.GetTags());
            World.RunUntil(() => false, 150);
            Assert.Equal(35f, health.Amount, 3);

            // A second elixir while the first works adds no second effect and doesn't lengthen it (no summaryTimeout).
            World.FromMenu("elixir_regeneration", "Drink");
            Assert.Single(effects.GetActiveEffects(), e => e.GetName() == "elixir_regeneration");
            World.RunUntil(() => false, 450);
            Assert.DoesNotContain(effects.GetActiveEffects(), e => e.GetName() == "elixir_regeneration");
            Assert.Equal(70f, health.Amount, 3);
            World.RunUntil(() => false, 120);
            Assert.Equal(70f, health.Amount, 3);
            health.Increase(health.MaxAmount);
        }
    }
}
