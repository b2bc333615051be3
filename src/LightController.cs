/*
 * Drives per-room scene lighting: OnServiceStart builds one LightData per world room, finds the
 * player's starting room and enables the service, and room-change events then pick which entry is
 * used. Each Tick interpolates that entry between two time phases and eases the directional light,
 * player light, ambient settings, fog and vignette toward its targets, while Sync sets them at
 * once. Update keeps the player light and fog height tied to the player, and Save and Load copy
 * the live values through a Hashtable.
 */
using System.Collections;
using System.Xml;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Player;
using SydaVio.Services;
using SydaVio.Main.Helpers;
using UnityEngine;

public class LightController : BaseService
{
    private GlobalFog globalFog;

    private Light playerLight;
    private Light directionLight;
    private FogVolume fogSource;
    private Vignetting vignettingEffect;

    private LightData[] lightData;

    private bool serviceEnabled;
    private string currentRoom;
    private int currentIndex;

    /// <summary>
    /// Multiplies only the directional light intensity and ambient intensity targets, in both
    /// ApplyValues and Sync.
    /// </summary>
    public float brightness = 1f;
    private const float timeStep = 2f;

    private Hashtable dt;
    
    /// <summary>
    ///     Инициализация сервиса освещения.
    ///     Вызывается при запуске игры.
    /// </summary>
    public LightController()
    {
        // Needs the scene objects Directional light, Player Light and Fog, plus GlobalFog on
        // Camera.main and Vignetting on the main camera entity; a missing one throws here. The fog
        // volume is reparented to the camera so it moves with it.
        directionLight = GameObject.Find("Directional light").GetComponent<Light>();
        playerLight = GameObject.Find("Player Light").GetComponent<Light>();
        globalFog = Camera.main.GetComponent<GlobalFog>();
        fogSource = GameObject.Find("Fog").GetComponent<FogVolume>();
        fogSource.transform.parent = CameraEntity.mainCamera.transform;
        vignettingEffect = CameraEntity.mainCamera.GetComponent<Vignetting>();
    }
    public override void OnServiceStart()
    {
        var worldRooms = GameController.instance.worldFacade.roomDistribution.GetWorldRooms();
        // Загружаем данные о освещении из конфига
        lightData = new LightData[worldRooms.Count];
        for (var i = 0; i < worldRooms.Count; i++)
        {
            // When the world config has lighting nodes, every room is built from those same nodes;
            // otherwise each room uses its own lighting XML.
            XmlNodeList nodes = GameController.instance.worldFacade.worldConfig.GetLightingData();
            if (nodes != null && nodes.Count > 0)
            {
                lightData[i] = new LightData(worldRooms[i].GetName(), nodes);
                
            } else
            {
                lightData[i] = new LightData(worldRooms[i].GetName(), worldRooms[i].xmlNodeLighting);

            }
        }
        // Привязываем событие
        GameController.instance.playerEntity.OnRoomChanged += OnRoomChanged;
        SydaVio.Main.Helpers.MegaConsole.AddFunc("Smooth lighting", MegaConsole, null);
        // Первый тик
        var room = GameController.instance.worldFacade.roomDistribution.GetRoom(GameController.instance.worldFacade.GetCharacterPosition().x, GameController.instance.worldFacade.GetCharacterPosition().y);
        // The starting room is found from the character position and applied through OnRoomChanged
        // before serviceEnabled is set, so the first Tick already uses the right entry.
        currentRoom = room.GetName();
        OnRoomChanged(currentRoom);
        serviceEnabled = true;

    }
    /// <summary>
    ///     Проверяет наличие необходимости обновлять сервис
    /// </summary>
    /// <returns></returns>
    public override bool NeedUpdate()
    {
        return true;
    }
    /// <summary>
    ///     Апдейт сервиса освещения.
    /// </summary>
	public override void Update()
	{
        base.Update();
		if (GameController.instance.playerEntity != null)
		{
		    // The player light hovers 8 units above the player and the fog height sits 25 units
		    // below the player's y; e.g. a player at y 40 gives a light at 48 and a fog height of
		    // 15.
		    playerLight.transform.position = GameController.instance.playerEntity.cachedTransform.position + Vector3.up * 8;
		    globalFog.height = GameController.instance.playerEntity.cachedTransform.position.y - 25;
		}
    }
    /// <summary>
    ///     Вызывается при смене комнаты игроком.
    /// </summary>
    /// <param name="roomName">Название комнаты.</param>
    private void OnRoomChanged(string roomName)
    {
        currentRoom = roomName;
        // Linear search by room name; if none matches, currentIndex keeps its previous value,
        // which is 0 before any match.
        for (var i = 0; i < lightData.Length; i++)
        {
            if (lightData[i].roomName == currentRoom)
            {
                currentIndex = i;
                break;
            }
        }
    }

    private void ApplyValues()
    {
        // Each value moves Time.deltaTime * timeStep of its remaining gap per call; at 60 frames a
        // second that is about 0.033, so roughly 87% of the gap closes over one second.
        directionLight.color = Color.Lerp(directionLight.color, lightData[currentIndex].currentDirectionLightColor, Time.deltaTime * timeStep);
        RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, lightData[currentIndex].currentAmbientLightColor, Time.deltaTime * timeStep);
        fogSource.FogColor = Color.Lerp(fogSource.FogColor, lightData[currentIndex].currentFogColor, Time.deltaTime * timeStep);
        directionLight.intensity = Mathf.Lerp(directionLight.intensity, lightData[currentIndex].currentIntensity * brightness, Time.deltaTime * timeStep);
        directionLight.shadowStrength = Mathf.Lerp(directionLight.shadowStrength, lightData[currentIndex].currentShadowStrength, Time.deltaTime * timeStep);
        vignettingEffect.intensity = Mathf.Lerp(vignettingEffect.intensity, lightData[currentIndex].currentVignetting, Time.deltaTime * timeStep);
        fogSource.Visibility = Mathf.Lerp(fogSource.Visibility, lightData[currentIndex].currentVisibility, Time.deltaTime * timeStep);
        RenderSettings.ambientIntensity = Mathf.Lerp(RenderSettings.ambientIntensity, lightData[currentIndex].currentAmbientIntensity * brightness, Time.deltaTime * timeStep);
        directionLight.transform.rotation = Quaternion.Lerp(directionLight.transform.rotation, lightData[currentIndex].currentSunAngle, Time.deltaTime * timeStep);
        playerLight.intensity = Mathf.Lerp(playerLight.intensity, lightData[currentIndex].currentPlayerLightIntensity, Time.deltaTime * timeStep);
        playerLight.color = Color.Lerp(playerLight.color, lightData[currentIndex].currentPlayerLightColor, Time.deltaTime * timeStep);
        globalFog.globalFogColor = Color.Lerp(globalFog.globalFogColor, lightData[currentIndex].currentGlobalFogColor, Time.deltaTime * timeStep);
    }

    /// <summary>
    ///     Синхронизирует значения освещения с мировым временем.
    /// </summary>
    public void Sync()
    {
        // Освещение
        directionLight.color = lightData[currentIndex].currentDirectionLightColor;
        // Set without easing, unlike ApplyValues, so lighting jumps straight to the current room's
        // interpolated targets.
        RenderSettings.ambientLight = lightData[currentIndex].currentAmbientLightColor;
        fogSource.FogColor = lightData[currentIndex].currentFogColor;
        directionLight.intensity = lightData[currentIndex].currentIntensity * brightness;
        directionLight.shadowStrength = lightData[currentIndex].currentShadowStrength;
        vignettingEffect.intensity = lightData[currentIndex].currentVignetting;
        fogSource.Visibility = lightData[currentIndex].currentVisibility;
        RenderSettings.ambientIntensity = lightData[currentIndex].currentAmbientIntensity * brightness;
        directionLight.transform.rotation = lightData[currentIndex].currentSunAngle;
        playerLight.intensity = lightData[currentIndex].currentPlayerLightIntensity;
        playerLight.color = lightData[currentIndex].currentPlayerLightColor;
        globalFog.globalFogColor = lightData[currentIndex].currentGlobalFogColor;
    }

    /// <summary>
    ///     Тик сервиса.
    /// </summary>
    public void Tick(float lerpValue, int currentPhase, int nextPhase)
    {
        // Does nothing until OnServiceStart finishes or while the console toggle is off; otherwise
        // the room's data is interpolated between the two phases by lerpValue, then ApplyValues
        // eases toward the result.
        if (!serviceEnabled) return;
        lightData[currentIndex].Lerp(lerpValue, currentPhase, nextPhase);
        ApplyValues();
    }

    public void Save(Hashtable dt)
    {
        // Hashtable.Add throws on an existing key, so the table passed in must not already hold
        // these twelve keys.
        dt.Add("directionLight", directionLight.color);
        dt.Add("ambientLight", RenderSettings.ambientLight);
        dt.Add("fogColor", fogSource.FogColor);
        dt.Add("directionLightIntensity", directionLight.intensity);
        dt.Add("shadowStrength", directionLight.shadowStrength);
        dt.Add("vignettingEffectIntensity", vignettingEffect.intensity);
        dt.Add("fogVisibility", fogSource.Visibility);
        dt.Add("ambientIntensity", RenderSettings.ambientIntensity);
        dt.Add("directionLightRotation", directionLight.transform.rotation);
        dt.Add("playerLightIntensity", playerLight.intensity);
        dt.Add("playerLightColor", playerLight.color);
        dt.Add("globalFogColor", globalFog.globalFogColor);
    }

    public void Load(Hashtable dt)
    {
        // Each key must be present with the boxed type Save wrote; a missing key or another type
        // makes the cast throw. The loaded values become the starting point the next Tick eases
        // from.
        directionLight.color = (Color)dt["directionLight"];
        RenderSettings.ambientLight = (Color)dt["ambientLight"];
        fogSource.FogColor = (Color)dt["fogColor"]; 
        directionLight.intensity = (float)dt["directionLightIntensity"];
        directionLight.shadowStrength = (float)dt["shadowStrength"];
        vignettingEffect.intensity = (float)dt["vignettingEffectIntensity"];
        fogSource.Visibility = (float)dt["fogVisibility"];
        RenderSettings.ambientIntensity = (float)dt["ambientIntensity"];
        directionLight.transform.rotation = (Quaternion)dt["directionLightRotation"];
        playerLight.intensity = (float)dt["playerLightIntensity"];
        playerLight.color = (Color)dt["playerLightColor"];
        globalFog.globalFogColor = (Color)dt["globalFogColor"];
    }

    private int MegaConsole ()
    {
        GUILayout.BeginVertical(GUILayout.Width(150));


        // Switching the toggle off makes Tick return early, freezing the lighting at its current
        // values rather than restoring anything.
        serviceEnabled = GUILayout.Toggle(serviceEnabled, "Enable smooth lighting",new GUILayoutOption[]{});

        GUILayout.EndVertical();
        return 0;
    }
}
