/*
 * Combines three sources: the entity's own IntentSender, its IntentReceiver and the static
 * IntentSender.all list shared by every sender.
 */
using System.Collections.Generic;
using SydaVio.Components;

// Answers the AI about intents: those on its entity, those its entity is part of, those on entities of given types.
public class IntentHandler : BaseComponent
{
    public bool HaveIntent(params string[] intentTypes)
    {
        IntentSender sender = GetComponent<IntentSender>();
        // The sender's list is not pruned, so dead intents are skipped here with IsAlive.
        if (sender != null && sender.GetIntents().Exists(x => x.IsAlive() && x.IsType(intentTypes)))
        {
            return true;
        }
        return HaveIntentForMe(intentTypes);
    }

    public bool HaveIntentForMe(string[] intentTypes)
    {
        return GetOnMeIntents(intentTypes).Count > 0;
    }

    public List<IntentData> GetOnMeIntents(string[] intentTypes)
    {
        IntentReceiver receiver = GetComponent<IntentReceiver>();
        if (receiver == null) return new List<IntentData>();

        // The receiver's GetIntents has already dropped dead intents, so only the type is checked.
        return receiver.GetIntents().FindAll(x => x.IsType(intentTypes));
    }

    public bool HaveIntentForEntity(string[] entityTypes, string[] intentTypes)
    {
        return GetOnEntityIntents(entityTypes, intentTypes).Count > 0;
    }

    public List<IntentData> GetOnEntityIntents(string[] entityTypes, string[] intentTypes)
    {
        // Dead intents are pruned from the shared list first. Every intent left then has a live
        // target, so GetTarget cannot be null in the filter.
        IntentSender.all.RemoveAll(x => !x.IsAlive());
        return IntentSender.all.FindAll(x => x.IsType(intentTypes) && x.GetTarget().CheckTypes(entityTypes));
    }
}
