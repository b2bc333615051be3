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

            // Lifted (as a knockback or a jump leaves him), he falls back to the ground.
            Hero.transform.position += Vector3.up * 3f;
            World.RunUntil(() => false, 60);
            Assert.Equal(Ground(Hero.transform.position), Hero.transform.position.y, 1);

            // Walking to the nearest block of the world's edge, on the move key that heads most nearly at it.
            Vector3 start = Hero.transform.position;
            Transform block = GameObject.Find("edges").GetComponentsInChildren<BoxCollider>().Select(b => b.transform)
                .OrderBy(b => Vector3.Distance(b.position, start)).First();
            Vector3 to = block.position - start;
            to.y = 0f;
            float angle = CameraEntity.current.angle;
            var keys = new[] { (KeyCode.W, Vector3.forward), (KeyCode.S, Vector3.back), (KeyCode.A, Vector3.left), (KeyCode.D, Vector3.right) };
            KeyCode key = keys.OrderByDescending(k => Vector3.Dot(k.Item2.RotateAroundY(angle), to.normalized)).First().Item1;
            var rooms = GameController.instance.worldFacade.roomDistribution;
            bool inside = true;
            Input.SetKey(key, true);
            for (int i = 0; i < (int)(to.magnitude * 20f) + 600; i++)
            {
                Engine.Step();
                Vector3 p = Hero.transform.position;
                inside &= rooms.GetRoom(p.x, p.z) != null && Mathf.Abs(p.y - Ground(p)) < 0.5f;
            }
            Vector3 stopped = Hero.transform.position;
            Program.Run(60);
            Input.SetKey(key, false);
            Engine.Step();
            Assert.True(inside, "left the rooms at " + Hero.transform.position);
            Assert.True(Vector3.Distance(stopped, Hero.transform.position) < 1f, "still walking at " + Hero.transform.position);
            Assert.True(Vector3.Distance(block.position, Hero.transform.position) < 12f);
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
        }

        [Fact]
        public void RainAndMistComeAndGoWithTheirSoundsAndEffects()
        {
            World.NewGame();
            var weather = GameController.Service<WeatherService>();
            Assert.Contains(weather.loadedWeathers, w => w is SydaVio.Services.Weather.FXStormWeather);
            int from = AkSoundEngine.calls.Count;
            bool rainFx = false, mistFx = false;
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

        [Fact]
        public void MusicFadesOutWhileTheWorldLoads()
        {
            World.NewGame();
            Assert.NotNull(MusicController.inst);
            Assert.Equal("WwiseGlobal", MusicController.inst.name);
            Assert.Equal(0f, MusicController.inst.volume);
            var music = AkSoundEngine.calls.Where(c => c.method == "SetRTPCValue" && c.name == "MusicVolume").Select(c => (float)c.value).ToList();
            Assert.Contains(music, v => v > 0f && v < 0.9f * SydaVio.Profile.OptionsManager.MusicVolume);
            Assert.Contains(0f, music);
        }

        [Fact]
        public void WildRoomsHoldTheirScatteredSpiders()
        {
            World.NewGame();
            var rooms = GameController.instance.worldFacade.roomDistribution;
            var stream = GameController.instance.streamController;
            int wildPoints = rooms.GetRoomPoints().Count(p => p.m_Room.GetName() == "wild");
            int spiders = stream.GetAllGuids().Select(stream.GetStorageByGUID)
                .Count(s => s != null && s.GetString("type") == "SpiderEntity" && rooms.GetRoom(s.GetPosition().x, s.GetPosition().z)?.GetName() == "wild");
            // Each wild room's point places two; the rest are its RARE scatter.
            Assert.True(wildPoints > 0);
            Assert.True(spiders >= 2 * wildPoints + 4, spiders + " spiders in " + wildPoints + " wild rooms");
        }
    }
}
