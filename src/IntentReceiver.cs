/*
 * Filled by IntentSender.SendIntent and emptied by Forget and OnReset.
 */
using System.Collections.Generic;
using SydaVio.Components;

// Holds the intents that other entities announced on its entity.
public class IntentReceiver : BaseComponent
{
    private List<IntentData> received = new List<IntentData>();

    public List<IntentData> GetIntents()
    {
        // Dead intents are dropped on each read. The live list itself is returned, so callers
        // share it.
        received.RemoveAll(x => !x.IsAlive());
        return received;
    }

    public void Receive(IntentData intentData)
    {
        // A repeated intent is ignored.
        if (!received.Contains(intentData))
        {
            received.Add(intentData);
        }
    }

    public void Forget(IntentData intentData)
    {
        received.Remove(intentData);
    }

    public override void OnReset()
    {
        base.OnReset();
        received.Clear();
    }
}
