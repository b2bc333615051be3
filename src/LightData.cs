/*
 * The constructor turns each phase node into a colour array, a float array and a sun rotation, all
 * stored at the same index. Lerp blends two phases into the public current fields that are read
 * back. The order of colorKeys and floatKeys fixes which array slot feeds which field.
 */
using System.Collections.Generic;
using System.Xml;
using SydaVio.Extensions;
using UnityEngine;

// One room's lighting for each day phase (the <lighting><phase .../></lighting> nodes of the world or room
// XML), and the values blended between two phases that LightController applies.
// Phase attributes: directionLight, ambientLight, fog, playerLight, globalFog (colours, "#RRGGBB[AA]");
// intensity, shadowStrength, vignetting, visibility, ambientIntensity, playerLightIntensity; sunAnglex/y/z.
public class LightData
{
    private static readonly string[] colorKeys = { "directionLight", "ambientLight", "fog", "playerLight", "globalFog" };
    private static readonly string[] floatKeys = { "intensity", "shadowStrength", "vignetting", "visibility", "ambientIntensity", "playerLightIntensity" };
    /// <summary>
    /// These are paired by index with floatKeys: intensity 1, shadowStrength 1, vignetting 0,
    /// visibility 100, ambientIntensity 1, playerLightIntensity 0.
    /// </summary>
    private static readonly float[] floatDefaults = { 1f, 1f, 0f, 100f, 1f, 0f };

    public string roomName;

    public Color currentDirectionLightColor;
    public Color currentAmbientLightColor;
    public Color currentFogColor;
    public Color currentPlayerLightColor;
    public Color currentGlobalFogColor;
    public float currentIntensity;
    public float currentShadowStrength;
    public float currentVignetting;
    public float currentVisibility;
    public float currentAmbientIntensity;
    public float currentPlayerLightIntensity;
    public Quaternion currentSunAngle;

    /// <summary>
    /// Holds one entry per phase in each of the three lists, at the same index.
    /// </summary>
    private readonly List<Color[]> colors = new List<Color[]>();
    private readonly List<float[]> floats = new List<float[]>();
    private readonly List<Quaternion> sunAngles = new List<Quaternion>();

    public LightData(string roomName, XmlNodeList nodes)
    {
        this.roomName = roomName;
        if (nodes != null)
        {
            foreach (XmlNode node in nodes)
            {
                AddPhase(node);
            }
        }
        // Without any phase node, one default phase is added, so the modulo in Lerp never divides
        // by zero.
        if (sunAngles.Count == 0)
        {
            AddPhase(null);
        }
        // Starts the current fields at phase 0 unblended.
        Lerp(0f, 0, 0);
    }

    private void AddPhase(XmlNode node)
    {
        var c = new Color[colorKeys.Length];
        for (int i = 0; i < c.Length; i++)
        {
            // A missing or unparsable colour falls back to white.
            if (node == null || !ColorUtility.TryParseHtmlString(node.GetStringAttribute(colorKeys[i], ""), out c[i]))
            {
                c[i] = Color.white;
            }
        }
        var f = new float[floatKeys.Length];
        for (int i = 0; i < f.Length; i++)
        {
            f[i] = node == null ? floatDefaults[i] : node.GetFloatAttribute(floatKeys[i], floatDefaults[i]);
        }
        // The default sun rotation, used when there is no node or no attribute.
        Vector3 sun = new Vector3(50f, -30f, 0f);
        colors.Add(c);
        floats.Add(f);
        sunAngles.Add(Quaternion.Euler(node == null ? sun : node.GetVector3Attribute("sunAngle", sun)));
    }

    // Blends phase `from` (t = 0) into phase `to` (t = 1); phases past the last one wrap around.
    public void Lerp(float t, int from, int to)
    {
        // Wraps both indices into range, negatives included. For example, with 4 phases, to = 4
        // gives 0 and from = -1 gives 3.
        int a = ((from % colors.Count) + colors.Count) % colors.Count;
        int b = ((to % colors.Count) + colors.Count) % colors.Count;
        var c = new Color[colorKeys.Length];
        for (int i = 0; i < c.Length; i++)
        {
            // Color.Lerp, Mathf.Lerp and Quaternion.Lerp clamp t to 0..1, so a t past 1 holds
            // phase `to`.
            c[i] = Color.Lerp(colors[a][i], colors[b][i], t);
        }
        var f = new float[floatKeys.Length];
        for (int i = 0; i < f.Length; i++)
        {
            f[i] = Mathf.Lerp(floats[a][i], floats[b][i], t);
        }
        // These assignments follow the order of colorKeys and floatKeys; reordering either array
        // changes which value lands in which field.
        currentDirectionLightColor = c[0];
        currentAmbientLightColor = c[1];
        currentFogColor = c[2];
        currentPlayerLightColor = c[3];
        currentGlobalFogColor = c[4];
        currentIntensity = f[0];
        currentShadowStrength = f[1];
        currentVignetting = f[2];
        currentVisibility = f[3];
        currentAmbientIntensity = f[4];
        currentPlayerLightIntensity = f[5];
        currentSunAngle = Quaternion.Lerp(sunAngles[a], sunAngles[b], t);
    }
}
