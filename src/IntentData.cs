/*
 * Describes one intent that does not change after it is built. IntentSender, IntentReceiver and
 * IntentHandler keep and filter these records through IsAlive and IsType.
 */
using System.Collections;

// An announced action (an attack, a jump, a talk) of a source entity on a target entity.
public class IntentData
{
    private GameEntity target;
    private GameEntity source;
    private string intentType;
    private Hashtable data;

    public IntentData(GameEntity target, GameEntity source, string intentType, Hashtable data = null)
    {
        this.target = target;
        this.source = source;
        this.intentType = intentType;
        this.data = data;
    }

    public GameEntity GetTarget()
    {
        return target;
    }

    public GameEntity GetSource()
    {
        return source;
    }

    public string GetIntentType()
    {
        return intentType;
    }

    public object GetData(string key)
    {
        // With no data, or a key that is not present, the result is null, because the Hashtable
        // indexer returns null for absent keys.
        return data != null ? data[key] : null;
    }

    public bool IsAlive()
    {
        // The intent dies as soon as either entity is gone or inactive in the hierarchy.
        return source != null && target != null && source.gameObject.activeInHierarchy && target.gameObject.activeInHierarchy;
    }

    public bool IsType(string[] types)
    {
        // The match is exact and case-sensitive.
        return System.Array.IndexOf(types, intentType) > -1;
    }
}
