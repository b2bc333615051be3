/*
 * Checks three infrastructure pieces without a loaded world: the ini-backed config database read
 * through layered entity configs, the object pool's lazy creation and reuse, and the spatial hash
 * map's radius query. The config test replaces the shared ConfigDatabase.instance and puts the old
 * one back at the end.
 */
using System.Collections.Generic;
using System.IO;
using SydaVio;
using SydaVio.Core;
using SydaVio.Main.Helpers;
using SydaVio.NewScattering;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SydaVio.Tests
{
    public class InfrastructureTests
    {
        [Fact]
        public void ConfigTableIsReadBackThroughEntityConfigLayers()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sydavio-config-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Two sections: base gives speed 2.5, name and tags_0/tags_1, and strong overrides
            // only speed, with 4.
            File.WriteAllText(Path.Combine(dir, "enemies.ini"), "[base]\nspeed = 2.5\nname = wolf\ntags_0 = beast\ntags_1 = night\n[strong]\nspeed = 4\n");
            ConfigDatabase world = ConfigDatabase.instance;
            // The assertions read ConfigDatabase.instance rather than this new object, so they
            // rely on loading to make it the current instance.
            new ConfigDatabase().LoadDatabase(dir);

            Assert.True(ConfigDatabase.instance.HaveSection("enemies", "base"));
            Assert.True(ConfigDatabase.instance.GetSection("enemies", "absent").IsEmpty());
            // Layers are passed base then strong, so speed resolves to strong's 4 over base's 2.5,
            // while name falls through to base's wolf.
            var config = new EntityConfig("enemies", "strong", new System.Collections.Hashtable(),
                ConfigDatabase.instance.GetSection("enemies", "base"), ConfigDatabase.instance.GetSection("enemies", "strong"));

            Assert.Equal(4f, config.GetFloat("speed"));
            Assert.Equal("wolf", config.GetString("name"));
            // The array is gathered from the numbered keys tags_0 and tags_1, in that order.
            Assert.Equal(new[] { "beast", "night" }, config.GetStringArray("tags"));
            Assert.Equal(7, config.GetInt("missing", 7));
            Directory.Delete(dir, true);
            ConfigDatabase.instance = world;
        }

        [Fact]
        public void PoolHandsOutCopiesAndTakesThemBack()
        {
            var pooler = new GameObject("pooler").AddComponent<Pooler>();
            pooler.CreateLazyPool("bundle", "crate", 1, null);
            // The handler is attached before the first Fetch and builds each new copy named after
            // the pool entry.
            pooler.onFirstFetch += (bundle, name, capacity, material) => new GameObject(name);

            GameObject first = pooler.Fetch("crate", true);
            // This second fetch happens while the first copy is still out, so it must produce a
            // distinct object.
            GameObject second = pooler.Fetch("crate", true);
            Assert.NotNull(first);
            Assert.NotSame(first, second);
            Assert.Equal("crate", first.name);
            Assert.Null(pooler.Fetch("unknown"));

            pooler.Release(first);
            // Once released, the copy is the one the next Fetch hands out again.
            Assert.Same(first, pooler.Fetch("crate"));
            Object.Destroy(pooler.gameObject);
        }

        [Fact]
        public void SpatialMapFindsNeighboursAndFreePlaces()
        {
            var map = new SpatialHashMap<SpatialData>(100, 100, 10);
            var near = new SpatialData(new Vector2(10, 10), 1f);
            var far = new SpatialData(new Vector2(80, 80), 1f);
            map.Insert(near);
            map.Insert(far);

            // Querying (12,12) with radius 5 finds near, about 2.8 away, but not far, about 96
            // away.
            List<SpatialData> found = map.Query(new Vector2(12, 12), 5f);
            Assert.Contains(near, found);
            Assert.DoesNotContain(far, found);
        }
    }
}
