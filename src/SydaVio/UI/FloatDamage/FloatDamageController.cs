/*
 * Shows floating damage numbers from a pool of reusable labels and tracks the ones on screen. Show
 * fetches a label, starts its animation and speeds up older labels for the same entity. Each label
 * calls Release when its animation ends, which returns it to the pool and drops it from the active
 * list.
 */
using System.Linq;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Services;
using SydaVio.UI.Interfaces;

namespace SydaVio.UI.FloatDamage
{
    public class FloatDamageController : MonoBehaviourService
    {
        ObjectPool labelPool;

        System.Collections.Generic.List<FloatDamageLabel> activeLabels;

        public void Awake()
        {
            activeLabels = new System.Collections.Generic.List<FloatDamageLabel>();

            labelPool = gameObject.AddComponent<ObjectPool>();
            // The first child of this object is the label template; it gets FloatDamageLabel
            // before Setup because Show reads that component from every fetched object.
            labelPool.transform.GetChild(0).gameObject.AddComponent<FloatDamageLabel>();
            labelPool.Setup(labelPool.transform.GetChild(0).gameObject, 10);
        }

        public void Show(GameEntity entity, Vector3 position, Color color, string value)
        {
            FloatDamageLabel label = labelPool.Fetch(true).GetComponent<FloatDamageLabel>();
            label.Show(position, color, value, this, entity);
            // Earlier labels for the same entity rise 1.4 times faster on each new hit, so stacked
            // numbers spread apart: 50 becomes 70, then 98 after another hit. The new label is
            // added afterwards, so it keeps its own speed.
            activeLabels.Where(x => x.entity == entity).ToList().ForEach(x => x.vertical_speed *= 1.4f);
            activeLabels.Add(label);
        }

        public void Release(FloatDamageLabel label)
        {
            labelPool.Release(label.gameObject);
            activeLabels.Remove(label);

        }

    }
}
