using System.Linq;
using SydaVio.Audio;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Host;
using SydaVio.Services;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The world as the shipped data builds it: its edge, the hero's footing, light, weather, music and scattered enemies.
    public class EnvironmentTests
    {
        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }

        static float Ground(Vector3 p) { return GameController.instance.worldFacade.GetHeight(p); }

        // Game seconds at a lower frame rate (the frame loop as a slow machine runs it).
        static void Seconds(float seconds, System.Action each = null)
        {
            // 0.25 s steps, so 150 s is 600 steps.
            for (float t = 0f; t < seconds; t += 0.25f)
            {
                Engine.Step(0.25f);
                each?.Invoke();
            }
        }

        [Fact]
        public void HeroStandsOnTheGroundFallsBackToItAndTheWorldsEdgeStopsHim()
        {
            World.NewGame();
            Assert.Equal(Ground(Hero.transform.position), Hero.transform.position.y, 2);
            // Void cells lie between every room and the map's border, where no edge block stands.
            float map = GameController.instance.worldFacade.worldSize + 1f;
            Assert.DoesNotContain(GameController.instance.worldFacade.roomDistribution.GetCells(), c => c.customData != null && c.halfEdges.Any(h =>
                Mathf.Min(h.GetStartPoint().x, h.GetStartPoint().y) < 0.01f || Mathf.Max(h.GetStartPoint().x, h.GetStartPoint().y) > map - 0.01f));

            // Lifted (as a knockback or a jump leaves him), he falls back to the ground.
            Hero.transform.position += Vector3.up * 3f;
            World.RunUntil(() => false, 60);
            Assert.Equal(Ground(Hero.transform.position), Hero.transform.position.y, 1);

            // The hero in a room, on the terrain, 8 m before a block of the world's edge with nothing between, on the move key
            // that heads at it across the edge (within 30 degrees of straight on: the line to the nearest other block runs
            // along the edge) into the void beyond.
            var rooms = GameController.instance.worldFacade.roomDistribution;
            // Move keys act along the camera's angle, so each key's world direction is turned by
            // it.
            float angle = CameraEntity.current.angle, size = GameController.instance.worldFacade.worldSize;
            var keys = new[] { (KeyCode.W, Vector3.forward), (KeyCode.S, Vector3.back), (KeyCode.A, Vector3.left), (KeyCode.D, Vector3.right) };
            var blocks = GameObject.Find("edges").GetComponentsInChildren<Collider>();
            // Blocks are tried nearest first, each with all four keys. The start point is 8 m
            // before the block, opposite the key's direction.
            var way = blocks.OrderBy(b => Vector3.Distance(b.transform.position, Hero.transform.position))
                .SelectMany(b => keys.Select(k => (k.Item1, b, dir: k.Item2.RotateAroundY(angle))))
                .Select(w => (w.Item1, w.b, w.dir, from: w.b.transform.position - w.dir * 8f))
                .First(w =>
                {
                    // The cast starts 1 m above ground. The point checked outside is 6 m past the
                    // block.
                    Vector3 from = new Vector3(w.from.x, Ground(w.from) + 1f, w.from.z), beyond = w.b.transform.position + w.dir * 6f;
                    // The start must lie at least 1 m inside the map, in a room, with ground
                    // within 0.1 of 50. The point past the block must be in no room.
                    if (from.x < 1f || from.z < 1f || from.x > size - 1f || from.z > size - 1f || rooms.GetRoom(from.x, from.z) == null
                        || Mathf.Abs(Ground(from) - 50f) > 0.1f || rooms.GetRoom(beyond.x, beyond.z) != null)
                    {
                        return false;
                    }
                    Vector3 along = blocks.Where(o => o != w.b).OrderBy(o => Vector3.Distance(o.transform.position, w.b.transform.position)).First().transform.position - w.b.transform.position;
                    var hit = Physics.SphereCastAll(new Ray(from, w.dir), 0.5f, 10f).Where(h => h.collider.transform.root != Hero.transform.root).OrderBy(h => h.distance).FirstOrDefault();
                    // |dot| < 0.5 keeps the key's direction more than 60 degrees from the line to
                    // the nearest other block. The first hit, ignoring the hero's own colliders,
                    // must be this block at a distance above zero.
                    return Mathf.Abs(Vector3.Dot(w.dir, new Vector3(along.x, 0f, along.z).normalized)) < 0.5f && hit.collider == w.b && hit.distance > 0f;
                });
            KeyCode key = way.Item1;
            Hero.transform.position = new Vector3(way.from.x, Ground(way.from), way.from.z);
            // The stream is teleported as well as the hero, so the world loads around the new
            // place.
            GameController.instance.streamController.TeleportTargetTransform(GameController.instance.playerEntity.transform, way.from.x, Ground(way.from), way.from.z);
            Program.Run(10);
            bool inside = true;
            Input.SetKey(key, true);
            for (int i = 0; i < 300; i++)
            {
                Engine.Step();
                Vector3 p = Hero.transform.position;
                // Each of the 300 steps must keep him in a room and within 0.5 m of the ground.
                inside &= rooms.GetRoom(p.x, p.z) != null && Mathf.Abs(p.y - Ground(p)) < 0.5f;
            }
            Vector3 stopped = Hero.transform.position;
            Program.Run(60);
            Input.SetKey(key, false);
            Engine.Step();
            Assert.True(inside, "left the rooms at " + Hero.transform.position);
            // Over 60 more steps with the key still held, he must move less than 1 m.
            Assert.True(Vector3.Distance(stopped, Hero.transform.position) < 1f, "still walking at " + Hero.transform.position);
            // Against the edge (it may have slid along it to the next block).
            float edge = blocks.Min(b => Vector3.Scale(b.ClosestPoint(Hero.transform.position) - Hero.transform.position, new Vector3(1f, 0f, 1f)).magnitude);
            Assert.True(edge < 1.5f, "stopped " + edge + " m from the edge, at " + Hero.transform.position);
        }

        [Fact]
        public void TheSunChangesColourIntensityAndAngleFromMorningToDay()
        {
            World.NewGame();
            var sun = GameObject.Find("Directional light").GetComponent<Light>();
            Assert.Equal(DayTimeService.ePhase.PHASE_MORNING, GameController.Service<DayTimeService>().currentPhase);
            Color morning = sun.color;
            float intensity = sun.intensity;
            Quaternion rotation = sun.transform.rotation;
            Assert.NotEqual(Color.white, morning);
            Assert.InRange(intensity, 0.8f, 1f);

            // Morning's middle (8 h) to day's (13 h): five hours of 30 s.
            Seconds(150f);
            Assert.Equal(DayTimeService.ePhase.PHASE_DAY, GameController.Service<DayTimeService>().currentPhase);
            Assert.InRange(sun.intensity, 1.1f, 1.25f);
            Assert.True(sun.color.b > morning.b + 0.1f);
            Assert.True(Quaternion.Angle(rotation, sun.transform.rotation) > 20f);

            // Set to 23 h (as a script's SetCurrentPhase does): the night (21 h to 1 h) across midnight, not the day.
            GameController.Service<DayTimeService>().SetHours(23f);
            Assert.Equal(DayTimeService.ePhase.PHASE_NIGHT, GameController.Service<DayTimeService>().currentPhase);
        }

        [Fact]
        public void RainAndMistComeAndGoWithTheirSoundsAndEffects()
        {
            World.NewGame();
            var weather = GameController.Service<WeatherService>();
            Assert.Contains(weather.loadedWeathers, w => w is SydaVio.Services.Weather.FXStormWeather);
            // Only sound calls made after this point are checked.
            int from = AkSoundEngine.calls.Count;
            bool rainFx = false, mistFx = false;
            // Effects are checked every step, because each one exists only while its weather runs.
            Seconds(240f, () =>
            {
                rainFx |= weather.GetRunningWeatherName() == "rain" && GameObject.Find("Player/FX_Rain") != null;
                mistFx |= weather.GetRunningWeatherName() == "mist" && GameObject.Find("Player/FX_Mist") != null;
            });
            var posted = AkSoundEngine.calls.Skip(from).Where(c => c.method == "PostEvent").Select(c => c.name).ToList();
            foreach (string sound in new[] { "Play_Weather_Rain_Start", "Play_Weather_Rain_Stop", "Play_Weather_Mist_Start", "Play_Weather_Mist_Stop" })
            {
                Assert.Contains(sound, posted);
            }
            Assert.True(rainFx && mistFx);
        }

        // A loading world fades the music out (TaskVolumeFadeMusic); once the world has loaded it fades back in.
        [Fact]
        public void MusicFadesOutWhileTheWorldLoadsAndBackInOnceLoaded()
        {
            World.NewGame();
            Assert.NotNull(MusicController.inst);
            Assert.Equal("WwiseGlobal", MusicController.inst.name);
            var music = AkSoundEngine.calls.Where(c => c.method == "SetRTPCValue" && c.name == "MusicVolume").Select(c => (float)c.value).ToList();
            // A MusicVolume above zero but below 0.9 of the option volume shows the fade-out
            // happened.
            Assert.Contains(music, v => v > 0f && v < 0.9f * SydaVio.Profile.OptionsManager.MusicVolume);
            Assert.True(World.RunUntil(() => MusicController.inst.volume == 1f, 600));
            // A controller volume of 1 must post exactly the option volume.
            Assert.Equal(SydaVio.Profile.OptionsManager.MusicVolume, (float)AkSoundEngine.calls.Last(c => c.method == "SetRTPCValue" && c.name == "MusicVolume").value);
        }

        [Fact]
        public void WildRoomsHoldTheirScatteredSpiders()
        {
            World.NewGame();
            var rooms = GameController.instance.worldFacade.roomDistribution;
            var stream = GameController.instance.streamController;
            int wildPoints = rooms.GetRoomPoints().Count(p => p.m_Room.GetName() == "wild");
            // Counted from the stream's stored entries. Null storages, and positions outside every
            // room, are skipped.
            int spiders = stream.GetAllGuids().Select(stream.GetStorageByGUID)
                .Count(s => s != null && s.GetString("type") == "SpiderEntity" && rooms.GetRoom(s.GetPosition().x, s.GetPosition().z)?.GetName() == "wild");
            // Each wild room's point places two; the rest are its RARE scatter.
            Assert.True(wildPoints > 0);
            // Strictly more than two per wild point, so the scatter adds at least one.
            Assert.True(spiders > 2 * wildPoints, spiders + " spiders in " + wildPoints + " wild rooms");
        }
    }
}
