/*
 * Builds one child effect for each name in the `effects` list when started. Each child gets this
 * effect's damage block and processor. Every per-frame update and every damage pass then goes to
 * the children before this effect's own base handling. A child whose Update returns true is
 * stopped and dropped at once. On Stop, every remaining child is stopped and the list is emptied.
 */
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Services;

// Several entity effects as one: those listed in `effects` start, pass damage and stop with it.
public class SummaryEffect : EntityEffect
{
    /// <summary>
    /// Child effects that are running now; only Start adds to this list.
    /// </summary>
    private readonly List<EntityEffect> parts = new List<EntityEffect>();

    public SummaryEffect(string name) : base(name)
    {
    }

    public override void Start(DamageEffectProcessor effectProcessor)
    {
        base.Start(effectProcessor);
        foreach (string part in GetStringArray("effects"))
        {
            // Names that the service can't turn into an effect are skipped, so the list may hold
            // fewer children than there are names.
            EntityEffect effect = GameController.Service<DamageEffectService>().CreateEffect(part, effectProcessor.Entity);
            if (effect != null)
            {
                effect.SetDamageBlock(damageBlock);
                effect.Start(effectProcessor);
                parts.Add(effect);
            }
        }
    }

    public override bool Update()
    {
        // Walks backwards so that RemoveAt doesn't shift the children not yet visited.
        for (int i = parts.Count - 1; i >= 0; i--)
        {
            if (parts[i].Update())
            {
                parts[i].Stop();
                parts.RemoveAt(i);
            }
        }
        return base.Update();
    }

    public override void Stop()
    {
        foreach (EntityEffect part in parts)
        {
            part.Stop();
        }
        // Clearing means a second Stop finds no children to stop again.
        parts.Clear();
        base.Stop();
    }

    public override void PassPreSend(Damage damage)
    {
        parts.ForEach(p => p.PassPreSend(damage));
        base.PassPreSend(damage);
    }

    public override void PassSend(Damage damage)
    {
        parts.ForEach(p => p.PassSend(damage));
        base.PassSend(damage);
    }

    public override void PassPreReceive(Damage damage)
    {
        parts.ForEach(p => p.PassPreReceive(damage));
        base.PassPreReceive(damage);
    }

    public override void PassReceive(Damage damage)
    {
        parts.ForEach(p => p.PassReceive(damage));
        base.PassReceive(damage);
    }
}
