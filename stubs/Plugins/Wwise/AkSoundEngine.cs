// Stand-in for the Wwise sound engine's AkSoundEngine (global namespace): plays nothing; every call is kept in the
// public record `calls`, and each posted event gets the next playing id.
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    public sealed class Call
    {
        public string method;
        public string name;
        public object value;
        public GameObject target;
        public uint playingId;
    }

    public static readonly List<Call> calls = new List<Call>();

    private static uint lastPlayingId;

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        Record("PostEvent", eventName, null, gameObject, ++lastPlayingId);
        return lastPlayingId;
    }

    public static void SetSwitch(string switchGroup, string switchState, GameObject gameObject)
    {
        Record("SetSwitch", switchGroup, switchState, gameObject, 0);
    }

    public static void SetState(string stateGroup, string state)
    {
        Record("SetState", stateGroup, state, null, 0);
    }

    public static void SetRTPCValue(string name, float value)
    {
        Record("SetRTPCValue", name, value, null, 0);
    }

    public static void StopAll()
    {
        Record("StopAll", null, null, null, 0);
    }

    private static void Record(string method, string name, object value, GameObject target, uint playingId)
    {
        lock (calls)
        {
            calls.Add(new Call { method = method, name = name, value = value, target = target, playingId = playingId });
        }
    }
}
