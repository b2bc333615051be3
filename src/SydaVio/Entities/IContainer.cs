/*
 * Contract for a slot-based item container: items are added, counted and removed by string id,
 * while slots are set, counted and drained by index.
 */
using UnityEngine;

namespace SydaVio.Entities
{
    public interface IContainer
    {
        SydaVio.Extensions.Components.Inventory.Item AddItem(string item, int count = 0);
        int GetItemCount(string item);
        void SetSlotFromUI(int idx, string item, int count);
        int GetSlotCount(int idx);
        int RemoveFromSlot(int idx, int count);
        void RemoveItems(string item, int count);
    }
}
