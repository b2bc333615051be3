/*
 * SendIntent records an intent in three places: the sender's own list, the static all list and the
 * target's IntentReceiver. RemoveIntent undoes all three, and OnReset withdraws every intent still
 * sent.
 */
using System.Collections.Generic;
using SydaVio.Components;

// Announces the intents of its entity: to the target's IntentReceiver and to the list of all running intents.
public class IntentSender : BaseComponent
{
    /// <summary>
    /// Shared by every sender. IntentHandler prunes its dead entries when it queries it.
    /// </summary>
    public static readonly List<IntentData> all = new List<IntentData>();

    private List<IntentData> sent = new List<IntentData>();

    public List<IntentData> GetIntents()
    {
        return sent;
    }

    public void SendIntent(IntentData intentData)
    {
        // A null target or a repeat send adds nothing, so no list gets a duplicate entry.
        if (intentData.GetTarget() == null || sent.Contains(intentData)) return;

        sent.Add(intentData);
        all.Add(intentData);
        IntentReceiver receiver = intentData.GetTarget().GetComponent<IntentReceiver>();
        if (receiver != null)
        {
            receiver.Receive(intentData);
        }
    }

    public void RemoveIntent(IntentData intentData)
    {
        if (intentData == null) return;

        sent.Remove(intentData);
        all.Remove(intentData);
        if (intentData.GetTarget() != null)
        {
            IntentReceiver receiver = intentData.GetTarget().GetComponent<IntentReceiver>();
            if (receiver != null)
            {
                receiver.Forget(intentData);
            }
        }
    }

    public override void OnReset()
    {
        base.OnReset();
        // The list is copied first because RemoveIntent changes it while the loop runs.
        foreach (IntentData intentData in sent.ToArray())
        {
            RemoveIntent(intentData);
        }
    }
}
