/*
 * Spawns loot around a GameEntity in the world. Every drop point is picked the same way: a random
 * horizontal direction is scaled to a distance between the entity's min_drop_radius and
 * max_drop_radius config values (1 and 4 by default) and added to the entity's position. That
 * horizontal offset, with a Y of 1, is also passed as the last DropItem argument. DropFromEntity
 * drops one named stack. DropFromEntityRandomSequence drops the next item of one randomly chosen
 * non-empty drop sequence. DropSet rolls a configured lootset through ParseHelper and scales its
 * counts by a quantity factor, which DropHalfSet sets to one half.
 */
using System;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.Helpers;
using SydaVio.QuestSystem;
using SydaVio.Services.DropSequence;
using UnityEngine;

namespace SydaVio.Helpers { 
    public class DropHelper { 
        public static void DropFromEntity(GameEntity source, string dropName)
        {
            float minDropRadius = source.config.GetFloat("min_drop_radius", 1f);
            float maxDropRadius = source.config.GetFloat("max_drop_radius", 4f);

            // dropName is "name" or "name:count": "wood:3" gives three wood and "wood" gives one.
            // Text after a second colon is ignored, and a count that is not an integer makes
            // int.Parse throw.
            string[] names_count = dropName.Split(':');

            string itemName;
            int itemCount;
            if (names_count.Length < 2) {
                itemName = names_count[0];
                itemCount = 1;
            } else {
                itemName = names_count[0];
                itemCount = int.Parse(names_count[1]);
            }

            // When the name has a drop sequence, the sequence's next item replaces both the name
            // and the parsed count.
            if (GameController.Service<DropSequenceService>().HaveSequence(itemName)) {
                Item seqDrop = GameController.Service<DropSequenceService>().GetNextItem(itemName);
                itemName = seqDrop.Name;
                itemCount = seqDrop.Count;
            }

            // Normalizing the unit-circle sample keeps only a direction, so the distance comes
            // from the Range call alone and lands between the two radii rather than anywhere
            // inside them.
            Vector2 randomDirection = UnityEngine.Random.insideUnitCircle;
            randomDirection.Normalize();
            randomDirection *= UnityEngine.Random.Range(minDropRadius, maxDropRadius);
            // Unlike DropSet, this drop starts 0.2 above the entity's height rather than at a
            // fixed 0.5, and it passes null item data.
            source.gameObject.DropItem(itemName, itemCount, null, new Vector3(randomDirection.x + source.transform.position.x, source.transform.position.y + source.height + 0.2f, randomDirection.y + source.transform.position.z), source, new Vector3(randomDirection.x, 1f, randomDirection.y)); 
        }

        /// <summary>
        /// Shuffles the given sequence names, then drops one item from the first sequence that
        /// HaveItems reports non-empty and stops. At most one item drops, and none if every
        /// sequence is empty or none is given.
        /// </summary>
        public static void DropFromEntityRandomSequence(GameEntity source, params string[] sequences) {
            List<string> seqs = new List<string>(sequences);
            System.Random r = new System.Random();
            // Fisher-Yates shuffle: walking i down from the end and swapping with a random j in
            // 0..i gives every order the same chance.
            for (int i = seqs.Count - 1; i > 0; i--) { int j = r.Next(i + 1); string tmp = seqs[i]; seqs[i] = seqs[j]; seqs[j] = tmp; }

            foreach (var sequence in seqs)
            {
                if (GameController.Service<DropSequenceService>().HaveItems(sequence))
                {
                    Item sequenceItem = GameController.Service<DropSequenceService>().GetNextItem(sequence);

                    float minDropRadius = source.config.GetFloat("min_drop_radius", 1f);
                    float maxDropRadius = source.config.GetFloat("max_drop_radius", 4f);

                    Vector2 randomDirection = UnityEngine.Random.insideUnitCircle;
                    randomDirection.Normalize();
                    randomDirection *= UnityEngine.Random.Range(minDropRadius, maxDropRadius);
                    source.gameObject.DropItem(sequenceItem.Name, sequenceItem.Count, sequenceItem.data, new Vector3(randomDirection.x + source.transform.position.x, source.transform.position.y + source.height + 0.2f, randomDirection.y + source.transform.position.z), source, new Vector3(randomDirection.x, 1f, randomDirection.y));
                    return;
                }
            }
        }

        /// <summary>
        /// Same as DropSet with quantity 0.5, so each rolled stack is halved with random rounding.
        /// </summary>
        public static void DropHalfSet(GameEntity source, string setName = null) {
            DropSet(source, setName, 0.5f);
        }

        /// <summary>
        /// Drops, in this order, the entity's forced item, one item from its drop_sequence_set, and
        /// itemCount rolls from its lootset, each at its own random point. qty scales only the
        /// lootset stack counts.
        /// </summary>
        public static void DropSet(GameEntity source, string setName = null, float qty = 1f)
        {
            float minDropRadius = source.config.GetFloat("min_drop_radius", 1f);
            float maxDropRadius = source.config.GetFloat("max_drop_radius", 4f);

            // The quest event fires first and unconditionally, so it is raised even when the
            // lootset turns out to be empty.
            GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("DROP_FROM_ENTITY", new string[] { source.GUID });

            string forceDropItem = source.config.GetString("force_drop_item", "");
            int forceDropItemCount = source.config.GetInt("force_drop_item_count", 1);
            if (!string.IsNullOrEmpty(forceDropItem)) {
                Vector2 randomDirection = UnityEngine.Random.insideUnitCircle;
                randomDirection.Normalize();
                randomDirection *= UnityEngine.Random.Range(minDropRadius, maxDropRadius);
                // The forced item drops before the lootset is read, so it appears even when the
                // set is empty or missing.
                source.gameObject.DropItem(forceDropItem, forceDropItemCount, new System.Collections.Hashtable(), new Vector3(randomDirection.x + source.transform.position.x, source.transform.position.y + 0.5f, randomDirection.y + source.transform.position.z), source, new Vector3(randomDirection.x, 1f, randomDirection.y));
            }

            // With no name given, the entity's lootset config value is used, and failing that the
            // entity's own name.
            if (string.IsNullOrEmpty(setName))
            { setName = source.config.GetString("lootset", source.name); }
            
            IniSectionAccessor sectionAccessor = GameController.instance.database.GetSection("lootsets", setName);
            int min = sectionAccessor.GetInt("min", 1);
            int max = sectionAccessor.GetInt("max", 1);
            string[] set = sectionAccessor.GetStringArray("set");

            // An empty set ends the method here, so the drop_sequence_set item below is also
            // skipped in that case.
            if (set == null || set.Length == 0)
                return;

            float[] priorities = sectionAccessor.GetFloatArray("set_chance");
            // Random.Range with int arguments excludes the upper bound, hence max + 1: min 1 and
            // max 3 gives 1, 2 or 3 rolls.
            int itemCount = UnityEngine.Random.Range(min, max + 1);

            string dropSequenceSet = source.config.GetString("drop_sequence_set", "");
            if (!string.IsNullOrEmpty(dropSequenceSet))
            {
                Item sequenceItem = GameController.Service<DropSequenceService>().GetNextItem(dropSequenceSet);
                if (sequenceItem != null) {
                    Vector2 randomDirection = UnityEngine.Random.insideUnitCircle;
                    randomDirection.Normalize();
                    randomDirection *= UnityEngine.Random.Range(minDropRadius, maxDropRadius);
                    source.gameObject.DropItem(sequenceItem.Name, sequenceItem.Count, sequenceItem.data, new Vector3(randomDirection.x + source.transform.position.x, source.transform.position.y + 0.5f, randomDirection.y + source.transform.position.z), source, new Vector3(randomDirection.x, 1f, randomDirection.y));
                }
            }

            for (int i = 0; i < itemCount; i++)
            {

                int nextItemIdx = -1;
                // set_chance holds one weight per set entry; without it every entry is equally
                // likely.
                if (priorities!= null && priorities.Length > 0)
                {
                    nextItemIdx = RandomHelper.SelectIndexByPriorities(priorities);
                }
                else
                {
                    nextItemIdx = UnityEngine.Random.Range(0, set.Length);
                }

                string nextItem = set[nextItemIdx];
                // An empty entry gives no drop for that roll, so a blank slot in the set acts as a
                // nothing outcome.
                if (!string.IsNullOrEmpty(nextItem))
                {
                    Item[] items = ParseHelper.ParseLootsetToItems(nextItem);

                    foreach (Item dropItem in items)
                    {
                        // One branch rounds up and the other rounds down. Count 3 with qty 0.5 is
                        // 1.5, which becomes 2 or 1, and count 1 becomes 1 or 0. With qty 1 the
                        // count is already whole and stays as it is.
                        if (MathfHelper.Chance(50))
                        {
                            dropItem.Count = Mathf.CeilToInt(dropItem.Count * qty);
                        }
                        else
                        {
                            dropItem.Count = Mathf.FloorToInt(dropItem.Count * qty);
                        }
                        // Stacks scaled down to zero are skipped rather than dropped empty.
                        if (dropItem.Count > 0)
                        {
                            Vector2 randomDirection = UnityEngine.Random.insideUnitCircle;
                            randomDirection.Normalize();
                            randomDirection *= UnityEngine.Random.Range(minDropRadius, maxDropRadius);
                            source.gameObject.DropItem(dropItem.Name, dropItem.Count, dropItem.data, new Vector3(randomDirection.x + source.transform.position.x, source.transform.position.y + 0.5f, randomDirection.y + source.transform.position.z), source, new Vector3(randomDirection.x, 1f, randomDirection.y));
                        }
                    }
                }
            }
        }
    }
}
