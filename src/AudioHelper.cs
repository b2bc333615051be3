/*
 * Forwards AkSoundEngine event posts, switch changes and state changes only while
 * AudioEditorHelper.IsMasterMuted returns false; otherwise each call does nothing. The overloads
 * without a Transform send to the static global object, so it must be assigned before they are
 * used.
 */
using UnityEngine;

using SydaVio;
using SydaVio.Main.Services;

public static class AudioHelper
{
    /// <summary>
    /// Target object for the overloads that take no source Transform.
    /// </summary>
    public static GameObject global;

    public static void PostEvent(Transform source, string eventName)
    {
        if (!AudioEditorHelper.IsMasterMuted())
        {
            AkSoundEngine.PostEvent(eventName, source.gameObject);
        }
    }

    public static void PostEvent(string eventName)
    {
        if (!AudioEditorHelper.IsMasterMuted())
        {
            AkSoundEngine.PostEvent(eventName, global);
        }
    }

    public static void SetSwitch(Transform source, string switchName, string value)
    {
        if (!AudioEditorHelper.IsMasterMuted())
        {
            AkSoundEngine.SetSwitch(switchName, value, source.gameObject);
        }
    }

    public static void SetSwitch(string switchName, string value)
    {
        if (!AudioEditorHelper.IsMasterMuted())
        {
            AkSoundEngine.SetSwitch(switchName, value, global);
        }
    }

    /// <summary>
    /// States are set globally in the sound engine, so no game object is passed here, unlike events
    /// and switches.
    /// </summary>
    public static void SetState(string stateGroup, string stateName)
    {
        if (!AudioEditorHelper.IsMasterMuted())
        {
            AkSoundEngine.SetState(stateGroup, stateName);
        }
    }
}
