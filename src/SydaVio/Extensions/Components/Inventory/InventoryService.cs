/*
 * Holds the item grids for a small chest and a larger inventory, and routes adds, removals, saving
 * and loading through them. InventoryService relays each grid's slot event through
 * OnInventoryChanged and turns money-tagged items into a MoneyService increase. It drops overflow
 * through DropManager and batches item-added notifications, so Update shows one card per item
 * after a short pause. InventoryGrid keeps a fixed-size array of Item slots and fills partial
 * stacks before empty slots; most changes raise both the global INVENTORY_SLOT_CHANGED event and
 * its own event. Item holds a name, a count and a data table, and reads everything else (tag,
 * stack limit, price, icon, description) from its items config section on each call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Services;
using SydaVio.Main.Services;
using SydaVio.Main.Helpers;
using SydaVio.Entities.Drop;
using SydaVio.Services.Money;

namespace SydaVio.Extensions.Components.Inventory
{
    /// <summary>
    /// NeedUpdate returns true, so Update runs every frame to drive the two timers. Constructing an
    /// instance also registers a debug console page.
    /// </summary>
    [Serializable]
    public class InventoryService : BaseService
    {
        /// <summary>
        /// Global event raised each time AddItem has to drop leftover items because the target grid
        /// had no room.
        /// </summary>
        public const string EVENT_INVENTORY_OVERLOAD = "EVENT_INVENTORY_OVERLOAD";

        /// <summary>
        /// Parameters match InventoryGrid's slot event: container name, slot index, item name, the
        /// slot's new count and its data table.
        /// </summary>
        public delegate void InventoryChanged(string container, int slotIndex, string name, int count, Hashtable data);

        public event InventoryChanged OnInventoryChanged;
    
        /// <summary>
        /// Keyed by container name. Only the two keys created in the constructor exist, so any
        /// other container name throws KeyNotFoundException in the methods that index it.
        /// </summary>
        public Dictionary<string, InventoryGrid> grids;
        /// <summary>
        /// Global event name raised by InventoryGrid with the container name, slot index, slot Item
        /// and the grid itself.
        /// </summary>
        public const string INVENTORY_SLOT_CHANGED = "INVENTORY_SLOT_CHANGED";

        /// <summary>
        /// Item section names from the config, filled by AddItemMegaConsoleInit. The console GUI
        /// draws nothing until this is set.
        /// </summary>
        private string[] allItemList;
        /// <summary>
        /// Static, so every instance shares the console scroll position.
        /// </summary>
        private static Vector2 ScrollItemList;
        
        /// <summary>
        /// Pending totals per item name, waiting to be shown as cards. The key "money" collects
        /// coin amounts.
        /// </summary>
        Dictionary<string, int> notificationStack = new Dictionary<string, int>();
        /// <summary>
        /// Counts down in Update, and the whole stack is shown when it reaches zero. Only a push
        /// made while the timer is not running starts it, so later pushes join the current batch
        /// and do not extend the wait.
        /// </summary>
        float notificationStackTimeout = 0;
        float notificationStackTimeoutMax = 0.5f;

        /// <summary>
        /// Seconds left before another inventory-full card may be shown. AddItem sets it to 5 after
        /// each card, so repeated overflow shows at most one card every 5 seconds.
        /// </summary>
        float inventoryFullTimeoutNotify = 0f;

        public InventoryService() : base()
        {
            // Both grids are created here, so Load and Deserialize can only fill these two keys.
            grids = new Dictionary<string, InventoryGrid>();
            grids["chest"] = new InventoryGrid(8, "chest");
            grids["inventory"] = new InventoryGrid(56, "inventory");

            foreach (KeyValuePair<string, InventoryGrid> pair in grids)
            {
                // Grid events reach listeners of OnInventoryChanged with their arguments
                // unchanged.
                pair.Value.InventorySlotChangedCore += this.OnGridInventoryChanged;
            }

            MegaConsole.AddFunc("Inventory Control", AddItemMegaConsoleGUI, AddItemMegaConsoleInit);
        }


        /// <summary>
        /// Relays a grid's slot event to OnInventoryChanged, and does nothing when no one is
        /// subscribed.
        /// </summary>
        public void OnGridInventoryChanged(string container, int slotIndex, string item, int count, Hashtable data)
        {
            if (OnInventoryChanged != null)
            {
                OnInventoryChanged(container, slotIndex, item, count, data);
            }
        }

        /// <summary>
        /// Example: adding 3 arrows and then 2 more within 0.5 s leaves arrows = 5 in the stack,
        /// and Update shows a single card reading x5.
        /// </summary>
        public void PushNotify(string item, int count)
        {
            if (notificationStackTimeout <= 0)
            {
                notificationStackTimeout = notificationStackTimeoutMax;
            }
            if (notificationStack.ContainsKey(item))
            {
                notificationStack[item] += count;
            }
            else
            {
                notificationStack[item] = count;
            }
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();

            // Counts down the inventory-full throttle, which AddItem checks before it shows that
            // card again.
            if (inventoryFullTimeoutNotify > 0)
            {
                inventoryFullTimeoutNotify -= Time.deltaTime;
            }
            
            if (notificationStackTimeout > 0)
            {
                notificationStackTimeout -= Time.deltaTime;
                // Checked inside the countdown branch, so the batch is shown exactly once, on the
                // frame the timer crosses zero.
                if (notificationStackTimeout <= 0)
                {
                    foreach (KeyValuePair<string, int> pair in notificationStack)
                    {
                        // Money entries get a fixed coin icon and urgent priority. Other entries
                        // build a temporary Item only to read its display name, icon path and rare
                        // colour from config.
                        if (pair.Key != "money")
                        {
                            Item item = new Item(pair.Key, pair.Value, null);
                    
                            GameController.Service<NotificationService>().ShowCard(TranslationsDataBase.GetString("_NARRATIVE_ITEM_ADDED"),
                                                                            TranslationsDataBase.GetString(item.GetTextName()) + " x" + item.Count,
                                                                            item.GetItemIconForInventoryPath(),
                                                                            NotificationCard.ePriority.NORMAL,
                                                                            item.GetRareColor());
                        } else
                        {
                            GameController.Service<NotificationService>().ShowCard(TranslationsDataBase.GetString("_NARRATIVE_MONEY_ADDED"),
                                                                                              SydaVio.Helpers.T._("_MONEY") + " x" + pair.Value,
                                                                                              "data/textures/icons/drop/coin.png",
                                                                                              NotificationCard.ePriority.URGENT);
                        }
                    }
                    // Cleared after the loop and not inside it, because changing a Dictionary
                    // while enumerating it throws.
                    notificationStack.Clear();
                }
            }
        }

        /// <summary>
        /// Runs when the console page opens. It reloads every item name, resets the visible list to
        /// all of them and sets the create count back to 1; the return value is always 0.
        /// </summary>
        public int AddItemMegaConsoleInit()
        {
            allItemList = GameController.instance.database.GetTable("items").SectionNamesToArray();
            currentConsoleItems.Clear();
            currentConsoleItems.AddRange(allItemList);
            countCreate = 1;
            return 0;
        }

        /// <summary>
        /// Keeps the names in allItemList that contain word, case-sensitively and in table order.
        /// An empty or null word returns a copy of the full list.
        /// </summary>
        List<string> SortByName(string word)
        {
            if(string.IsNullOrEmpty(word))
                return new List<string>(allItemList);
            List<string> list = new List<string>();
            for(int i = 0; i < allItemList.Length; i++)
            {
                if (allItemList[i].Contains(word))
                    list.Add(allItemList[i]);
            }
            return list;
        }
        List<string> currentConsoleItems = new List<string>();
        int countCreate = 1;

        public string stringToEdit = "";
        public string stringToCreate = "";
        /// <summary>
        /// Draws the console page on each GUI pass with immediate-mode GUILayout. Every Begin call
        /// is paired with its End in reverse order, and breaking that pairing corrupts the layout.
        /// </summary>
        public int AddItemMegaConsoleGUI()
        {
            if (allItemList == null)
                return 0;

            GUILayout.BeginVertical();
            
            GUILayout.Label("Count:" + countCreate);
            // The slider returns a float from 1 to 100, and the cast truncates it; for example
            // 37.8 becomes 37.
            countCreate = (int)GUILayout.HorizontalSlider(countCreate, 1, 100, GUILayout.Width(300));
            
            GUILayout.Label("Add by name:");
            GUILayout.BeginHorizontal();
            stringToCreate = GUILayout.TextField(stringToCreate);
            if (GUILayout.Button("Add"))
            {
                // Adds by the typed name with no check against the item table.
                AddItem(stringToCreate, countCreate, null);
            }
            GUILayout.EndHorizontal();

            GUILayout.Label("Filter:");

            // The filter box accepts at most 200 characters.
            string textEditor = GUILayout.TextArea(stringToEdit, 200);
            // The list is rebuilt only when the filter text changes, not on every GUI pass. The
            // second branch restores the full list when the box is cleared.
            if (!string.IsNullOrEmpty(textEditor) && stringToEdit != textEditor)
            {
                currentConsoleItems.Clear();
                currentConsoleItems = SortByName(textEditor);
                stringToEdit = textEditor;
            } else if (string.IsNullOrEmpty(textEditor) && stringToEdit != textEditor)
            {
                currentConsoleItems.Clear();
                currentConsoleItems = SortByName("");
                stringToEdit = textEditor;
            }

            ScrollItemList = GUILayout.BeginScrollView(ScrollItemList, GUILayout.Width(300));
            for (int i = 0; i < currentConsoleItems.Count; i++)
            {
                if (GUILayout.Button(currentConsoleItems[i]))
	            {
                    // Clicking a listed name adds countCreate of that item to the inventory
                    // container.
                    AddItem(currentConsoleItems[i], countCreate, null);
	            }
            }

            GUILayout.EndScrollView();

            GUILayout.EndVertical();

            return 0;
        }

        /// <summary>
        /// Passes the item's own data table through, so no new progress value or guid is generated
        /// for it.
        /// </summary>
        public Item AddItem(Item item, string container = "inventory")
        {
            return AddItem(item.Name, item.Count, item.data, container);
        }

        /// <summary>
        /// Scans from slot 0 and drops only the first slot that holds a positive count of a
        /// non-quest item. That slot's count is then set to 0, and the Item object stays in the
        /// slot. If no slot qualifies, nothing happens.
        /// </summary>
        public void DropAnyNonQuestItem(string container)
        {
            InventoryGrid grid = grids[container];
            for (int i = 0; i < grid.Count; i++)
            {
                Item item = grid.GetItem(i);
                if (item == null) continue;
                
                if (!string.IsNullOrEmpty(item.Name) && item.Count > 0 && !item.IsQuest())
                {
                    GameController.Service<DropManager>().DropFromPlayer(item);
                    grid.RemoveFromSlot(i, item.Count);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the leftover that could not be placed (count 0 when everything fit), or null for
        /// money. The caller's count and data describe the new item, and a null data table gets a
        /// fresh progress value and guid.
        /// </summary>
        public Item AddItem(string name, int count = 1, Hashtable data = null, string container = "inventory", bool autoDrop = true, bool notify = true)
        {
            Item item = new Item(name, count, data);
            // Money-tagged items never enter a grid. The amount goes straight to MoneyService, and
            // the method returns null before any quest or global events fire.
            if (!string.IsNullOrEmpty(item.GetString("tag")) && item.GetString("tag") == "money")
            {
                GameController.Service<MoneyService>().Increase(count);
                if (notify)
                {
                    PushNotify("money", count);
                }
                return null;
            }

            // The grid works on a clone, so item is left unchanged and result holds only the
            // leftover.
            Item result = grids[container].AddItem(item);
            // A quest item that did not fully fit evicts one non-quest stack and retries once with
            // the leftover. Example: adding 2 quest items places 1, the first non-quest slot is
            // dropped and emptied, and the remaining 1 then goes into that emptied slot.
            if (item.IsQuest() && result.Count > 0)
            {
                DropAnyNonQuestItem(container);
                result = grids[container].AddItem(result);
            }

            // The quest ITEM_ADDED event and the ITEM_ADDED_<NAME> global event fire once per unit
            // of the requested count, including units that are dropped below.
            for (int i = 0; i < count; i++)
            {
                GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("ITEM_ADDED", name);

                GlobalEvents.Execute("ITEM_ADDED_" + name.ToUpper());
            }

            // With autoDrop false, the leftover is simply returned to the caller and nothing is
            // dropped.
            if (autoDrop && result.Count > 0)
            {
                if (notify)
                {
                    if (inventoryFullTimeoutNotify <= 0)
                    {
                        GameController.Service<NotificationService>().ShowCard(TranslationsDataBase.GetString("_NARRATIVE_INFO"),
                                                TranslationsDataBase.GetString("_NARRATIVE_INVENTORY_FULL"), null,
                                                NotificationCard.ePriority.URGENT);


                        inventoryFullTimeoutNotify = 5f;
                    }
                }
                // Drops the leftover Item itself, which is the grid's clone.
                GameController.Service<DropManager>().DropFromPlayer(result);

                GlobalEvents.Execute(InventoryService.EVENT_INVENTORY_OVERLOAD);
            }

            // The pickup card is queued only when everything fit. A partial add shows only the
            // inventory-full card.
            if (result.Count == 0)
            {
                if (notify)
                {
                    PushNotify(item.Name, count);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Adds one full stack of the item. A missing or zero stackLimit falls back to adding a
        /// single item.
        /// </summary>
        public void AddStack(string item)
        {
            int count = GameController.instance.database.GetSection("items", item).GetInt("stackLimit", 0);
            if (count < 1) count = 1;

            AddItem(item, count, null);
        }
        /// <summary>
        /// Sums across all grids, chest included.
        /// </summary>
        public int GetItemCount(string item)
        {
            return grids.Sum(elem => elem.Value.GetItemCount(item));
        }

        public int GetSlotCount(string container, int idx)
        {
            // Throws when the slot is null, which is the case for a slot that has never been
            // filled.
            return grids[container].GetItem(idx).Count;
        }

        /// <summary>
        /// Returns how much of count could not be removed because the slot held fewer.
        /// </summary>
        public int RemoveFromSlot(string container, int idx, int count)
        {
            return grids[container].RemoveFromSlot(idx, count);
        }

        /// <summary>
        /// Takes from each grid in dictionary enumeration order until count is met. The final
        /// remainder is not returned to the caller.
        /// </summary>
        public void RemoveItems(string item, int count)
        {
            int remain = count;
            foreach (KeyValuePair<string, InventoryGrid> pair in grids)
            {
                remain = pair.Value.RemoveItem(item, remain);
                if (remain == 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Stores the table of every grid under data["inventory"]. Hashtable.Add throws if that key
        /// is already present.
        /// </summary>
        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            Hashtable inventoryDT = new Hashtable();
            Save(inventoryDT);

            data.Add("inventory", inventoryDT);
        }

        /// <summary>
        /// Builds a fresh service, so the two default grids exist, and fills them from the saved
        /// "inventory" table.
        /// </summary>
        public static InventoryService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            InventoryService service = new InventoryService();
            service.Load(data["inventory"] as Hashtable);
            return service;
        }

        /// <summary>
        /// Writes one sub-table per grid, keyed by container name.
        /// </summary>
        public void Save(Hashtable dt)
        {
            foreach (KeyValuePair<string, InventoryGrid> pair in grids)
            {
                Hashtable hashtable = new Hashtable();
                pair.Value.Save(hashtable);
                dt.Add(pair.Key, hashtable);
            }
        }
        
        /// <summary>
        /// Loads only the keys present in dt, and a key the constructor did not create throws.
        /// Grids absent from dt keep their current slots.
        /// </summary>
        public void Load(Hashtable dt)
        {
            foreach (DictionaryEntry pair in dt)
            {
                grids[(string)pair.Key].Load((Hashtable)pair.Value);
            }
        }
        /// <summary>
        /// Reads each child of the root's "preset" element, taking its name and count attributes,
        /// and adds it to the inventory without notification cards. Overflow is still dropped, and
        /// a non-numeric count makes int.Parse throw.
        /// </summary>
        public void LoadPreset(string xmlPath)
        {
            XmlDocument xml = new XmlDocument();
            XmlResolver resolver = new XmlDummyResolver();
            xml.XmlResolver = resolver;
            xml.Load(PathUtils.GetPath(xmlPath));
            XmlNodeList nodeList = xml.DocumentElement.SelectSingleNode("preset").ChildNodes;
            foreach (XmlNode node in nodeList)
            {
                var gunName = node.GetStringAttribute("name");
                var size = node.GetStringAttribute("count");
                int valueInt = int.Parse(size);
                AddItem(gunName, valueInt, null, "inventory", true, false);
            }
        }
    }

    /// <summary>
    /// A fixed-size slot array. A slot is empty when it is null or when it holds an Item whose
    /// count is 0; AddItem treats both the same.
    /// </summary>
    [Serializable]
    public class InventoryGrid
    {
        public delegate void EventHandlerFourParameters(string container, int slotIndex, string item, int count, Hashtable data);

        public event EventHandlerFourParameters InventorySlotChangedCore;

        /// <summary>
        /// Number of slots, not number of items.
        /// </summary>
        public int Count
        {
            get { return _grid.Length; }
        }
        public string Name { get; private set; }
        
        private Item[] _grid;
        /// <summary>
        /// An integer kept with the grid and round-tripped by Save and Load. Load casts it with no
        /// fallback, so saved tables must contain it.
        /// </summary>
        public int intData = 0;

        public InventoryGrid(int count, string name)
        {
            this.Name = name;
            this._grid = new Item[count];
        }

        /// <summary>
        /// Plain assignment with no events. Load uses it before raising the events itself.
        /// </summary>
        public void SetItem(int index, Item value)
        {
            _grid[index] = value;
        }

        /// <summary>
        /// Raises the global slot event, then the core event, then the quest and global ITEM_ADDED
        /// events for value's name.
        /// </summary>
        public void SetItemWithEvent(int index, Item value)
        {
            SetItem(index, value);
            GlobalEvents.Execute(InventoryService.INVENTORY_SLOT_CHANGED, Name, index, _grid[index], this);
            if (InventorySlotChangedCore != null)
            {
                InventorySlotChangedCore(Name, index, _grid[index].Name, _grid[index].Count, value.data);
            }
            GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("ITEM_ADDED", value.Name);
            GlobalEvents.Execute("ITEM_ADDED_" + value.Name.ToUpper());
        }

        /// <summary>
        /// May return null for a slot that has never been filled.
        /// </summary>
        public Item GetItem(int index)
        {
            return _grid[index];
        }

        /// <summary>
        /// Zero-count slots add nothing, so they need no special case.
        /// </summary>
        public int GetItemCount(string item)
        {
            int res = 0;
            for (int i = 0; i < Count; i++)
                if (_grid[i] != null && _grid[i].Name == item)
                    res += _grid[i].Count;
            return res;
        }

        /// <summary>
        /// Example: a slot holding 3 asked to remove 5 ends at 0 and returns 2. The Item stays in
        /// the slot with count 0.
        /// </summary>
        public int RemoveFromSlot(int idx, int count)
        {
            int val = _grid[idx].Count;
            int deltaVal = 0;
            val -= count;
            if (val < 0)
            {
                deltaVal = -val;
                val = 0;
            }
            _grid[idx].Count = val;
            GlobalEvents.Execute(InventoryService.INVENTORY_SLOT_CHANGED, Name, idx, _grid[idx], this);
            if (InventorySlotChangedCore != null)
            {
                InventorySlotChangedCore(Name, idx, _grid[idx].Name, _grid[idx].Count, _grid[idx].data);
            }
            return deltaVal;
        }

        /// <summary>
        /// Clears each non-null slot with the given chance as judged by MathfHelper.Chance, then
        /// packs the survivors to the front. No slot events are raised.
        /// </summary>
        public void ChanceRemove(int chance)
        {
            for (int i = 0; i < Count; i++)
            {
                if (_grid[i] != null && MathfHelper.Chance(chance))
                {
                    _grid[i] = null;
                }
            }
            Compact();
        }

        /// <summary>
        /// Sums price times count over every non-null slot, so zero-count slots add nothing.
        /// </summary>
        public int GetFullPrice()
        {
            int price = 0;
            for (int i = 0; i < Count; i++)
            {
                if (_grid[i] != null)
                {
                    price += _grid[i].GetFullPrice();
                }
            }
            return price;
        }

        /// <summary>
        /// Moves non-null slots to the front in their original order. Zero-count Items are not
        /// null, so they are kept.
        /// </summary>
        public void Compact()
        {
            Item[] newGrid = new Item[Count];
            int index = 0;
            for (int i = 0; i < Count; i++)
            {
                if (_grid[i] != null)
                {
                    newGrid[index] = _grid[i];
                    index++;
                }
            }
            _grid = newGrid;
        }

        /// <summary>
        /// Example: slots holding 4 and 5 of the item, remove 6. The first slot goes to 0 with 2
        /// remaining, the second drops to 3, and the method returns 0.
        /// </summary>
        public int RemoveItem(string item, int count)
        {
            int remain = count;
            for (int i = 0; i < Count; i++)
            {
                if (_grid[i] != null && _grid[i].Name == item)
                {
                    // The comparison is strict, so a slot holding exactly the remaining amount
                    // takes the else branch, ends at 0 and stops the loop.
                    if (remain > _grid[i].Count)
                    {
                        remain -= _grid[i].Count;
                        _grid[i].Count = 0;

                        if (InventorySlotChangedCore != null)
                        {
                            InventorySlotChangedCore(Name, i, _grid[i].Name, _grid[i].Count, _grid[i].data);
                        }
                    }
                    else
                    {
                        _grid[i].Count -= remain;
                        remain = 0;
                        if (InventorySlotChangedCore != null)
                        {
                            InventorySlotChangedCore(Name, i, _grid[i].Name, _grid[i].Count, _grid[i].data);
                        }
                    }
                    GlobalEvents.Execute(InventoryService.INVENTORY_SLOT_CHANGED, Name, i, _grid[i], this);
                }
                if (remain == 0)
                {
                    break;
                }
            }

            return remain;
        }


        /// <summary>
        /// A new array, but the Item objects in it are the grid's own, so changing them changes the
        /// grid.
        /// </summary>
        public Item[] GetItems()
        {
            Item[] res = new Item[Count];

            for (int i = 0; i < Count; i++) res[i] = _grid[i];
            return res;
        }

        /// <summary>
        /// Keeps named items with a positive count whose config tag equals tag. An item without a
        /// tag counts as "default".
        /// </summary>
        public List<Item> GetFilteredItems(string tag)
        {
            List<Item> res = new List<Item>();

            for (int i = 0; i < Count; i++) if (_grid[i] != null && _grid[i].Name != "" && 
                GameController.instance.database.GetSection("items", _grid[i].Name).GetString("tag", "default") == tag && _grid[i].Count > 0) res.Add(_grid[i]);
            return res;
        }

        /// <summary>
        /// Makes two passes: first topping up existing stacks of the same name, then filling empty
        /// slots. It returns the clone with whatever count did not fit.
        /// </summary>
        public Item AddItem(Item newItem)
        {
            Item stackItem = newItem.Clone();
            // A missing stackLimit means one item per slot here, whereas Item.Stack defaults to 0.
            int limit = GameController.instance.database.GetSection("items", stackItem.Name).GetInt("stackLimit", 1);
            for(int i = 0; i < Count; i++)
            {
                Item item = _grid[i];
                // Zero-count slots are skipped here and reused in the second pass.
                if(item != null && item.Name == stackItem.Name && item.Count > 0)
                {
                    // delta is the room left in this stack. Example: limit 10, slot holding 7,
                    // adding 5 gives delta 3, so the slot reaches 10 and 2 carry on to the next
                    // slot.
                    int delta = limit - item.Count;
                    if (delta >= stackItem.Count)
                    {
                        item.Count += stackItem.Count;
                        GlobalEvents.Execute(InventoryService.INVENTORY_SLOT_CHANGED, Name, i, _grid[i], this);
                        if (InventorySlotChangedCore != null)
                        {
                            InventorySlotChangedCore(Name, i, item.Name, item.Count, item.data);
                        }
                        stackItem.Count = 0;
                        break;
                    } else
                    {
                        stackItem.Count -= delta;
                        item.Count += delta;
                        GlobalEvents.Execute(InventoryService.INVENTORY_SLOT_CHANGED, Name, i, _grid[i], this);
                        if (InventorySlotChangedCore != null)
                        {
                            InventorySlotChangedCore(Name, i, item.Name, item.Count, item.data);
                        }
                    }
                }
            }
            // Fills empty slots up to limit each until nothing is left. When the first pass placed
            // everything, stackItem.Count is 0 and the slot check still runs once before the loop
            // breaks.
            for (int i = 0; i < Count; i++)
            {
                if (_grid[i] == null || _grid[i].Count == 0)
                {
                    // A zero-count Item already in the slot is reused, not replaced.
                    _grid[i] = _grid[i] ?? new Item("", 0, null);
                    _grid[i].Name = stackItem.Name;
                    if (stackItem.Count > limit)
                        _grid[i].Count = limit;
                    else
                        _grid[i].Count = stackItem.Count;
                    stackItem.Count -= _grid[i].Count;
                    // Every slot filled here gets the same data table reference as stackItem, so
                    // those slots share one table.
                    _grid[i].data = stackItem.data;
                    GlobalEvents.Execute(InventoryService.INVENTORY_SLOT_CHANGED, Name, i, _grid[i], this);
                    if (InventorySlotChangedCore != null)
                    {
                        InventorySlotChangedCore(Name, i, _grid[i].Name, _grid[i].Count, _grid[i].data);
                    }
                    if (stackItem.Count == 0)
                    {
                        break;
                    }
                }
            }
            return stackItem;
        }

        /// <summary>
        /// Expects intData and, for each saved slot i, the keys slot_count_i, slot_name_i and
        /// data_i. Slots with no saved count keep their current content, and the core event is
        /// passed null data.
        /// </summary>
        public void Load(Hashtable dt)
        {
            intData = (int)dt["intData"];
            for (int i = 0; i < _grid.Length; i++)
            {
                if (dt.ContainsKey("slot_count_" + i))
                {
                    SetItem(i, new Item((string)dt["slot_name_" + i], (int)dt["slot_count_" + i], (Hashtable)dt["data_" + i]));
                    GlobalEvents.Execute(InventoryService.INVENTORY_SLOT_CHANGED, Name, i, _grid[i], this);
                    if (InventorySlotChangedCore != null)
                    {
                        InventorySlotChangedCore(Name, i, _grid[i].Name, _grid[i].Count, null);
                    }
                }
            }
        }

        /// <summary>
        /// Writes only slots with a positive count. Empty slots therefore leave no keys and are
        /// skipped by Load.
        /// </summary>
        public void Save(Hashtable dt)
        {
            dt.Add("intData", intData);
            for (int i = 0; i < _grid.Length; i++)
            {
                if (_grid[i] != null && _grid[i].Count > 0)
                {
                    dt.Add("slot_count_" + i, _grid[i].Count);
                    dt.Add("slot_name_" + i, _grid[i].Name);
                    dt.Add("data_" + i, _grid[i].data);
                }
            }
        }

        /// <summary>
        /// Empties every slot without raising any slot events.
        /// </summary>
        public void Clear()
        {
            _grid = new Item[_grid.Length];
        }
    }

    /// <summary>
    /// Only Name, Count and data are stored on the item. Every other property reads the items
    /// config section on each call.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// With null data, a fresh table is built holding the item's config_progress (default 0)
        /// and a new Guid. Passed data is kept by reference.
        /// </summary>
        public Item(string name, int count, Hashtable data = null)
        {
            this.Name = name;
            this.Count = count;
            this.data = data;
            if (data == null)
            {
                this.data = new Hashtable();
                this.data.Add("progress", GameController.instance.database.GetSection("items",this.Name).GetFloat("config_progress", 0));
                this.data.Add("guid", System.Guid.NewGuid());
            }
        }

        /// <summary>
        /// Parses "name" or "name:count", with count defaulting to 1; data stays null on this path.
        /// Empty parts are removed, so "name:" also yields a count of 1.
        /// </summary>
        public Item(string data)
        {
            string[] splited = data.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            Name = splited[0];
            if (splited.Length > 1)
            {
                Count = int.Parse(splited[1]);
            }
            else
            {
                Count = 1;
            }
        }
        
        public string Name { get; set; }

        public int Count { get; set; }

        public Hashtable data;

        public string Tag
        {
            get
            {
                return GameController.instance.database.GetSection("items", Name).GetString("tag", "");
            }
        }

        public string SubTag
        {
            get
            {
                return GameController.instance.database.GetSection("items", Name).GetString("subTag", "");
            }
        }

        /// <summary>
        /// Defaults to 0 when the config has no stackLimit.
        /// </summary>
        public int Stack
        {
            get
            {
                return GameController.instance.database.GetSection("items", Name).GetInt("stackLimit", 0);
            }
        }

        /// <summary>
        /// An empty name and a count of 0, with data built by the main constructor.
        /// </summary>
        public static Item GetEmpty()
        {
            return new Item("", 0, null);
        }

        /// <summary>
        /// The new data table is a shallow copy: it is a separate table, but the values inside are
        /// shared with this item.
        /// </summary>
        public Item Clone()
        {
            return new Item(Name, Count, data != null ? (Hashtable)data.Clone() : null);
        }

        /// <summary>
        /// Uses the configured iconPath when it is set, otherwise the drop icon folder plus the
        /// item name and .png.
        /// </summary>
        public Sprite GetItemIconForInventory()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);
            if (section != null)
            {
                string icoPath = section.GetString("iconPath", "");
                if (!string.IsNullOrEmpty(icoPath))
                {
                    return GameFacadeSingleton.Instance.textureDatabase.GetSprite(icoPath);
                }
            }

            return GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/drop/" + Name + ".png");
        }

        /// <summary>
        /// Follows the same fallback rule as GetItemIconForInventory, but returns the path instead
        /// of loading the sprite.
        /// </summary>
        public string GetItemIconForInventoryPath()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);
            if (section == null || string.IsNullOrEmpty(section.GetString("iconPath", "")))
            {
                return "data/textures/icons/drop/" + Name + ".png";
            }
            return section.GetString("iconPath", "");
        }

        public Sprite GetItemIconForGadget()
        {
            return GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/gadget/" + Name + ".png");
        }

        /// <summary>
        /// Weapon and shooting_weapon items get their translated description with placeholders
        /// filled from the hero weapon config. Other items return the raw description, and an
        /// unknown item returns its name.
        /// </summary>
        public string GetDescription()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);

            if (section == null) return this.Name;

            if (section.GetString("tag", "") == "weapon" || section.GetString("tag", "") == "shooting_weapon")
            {

                XmlConfigAccessor weaponConfig = XmlConfigDatabase.GetConfigAccessor("data/config/weapons/heroes/");
                string description = section.GetString("description", "");

                description = SydaVio.Helpers.T._(description);

                // Matches {{key}} or {{key#n}}, where n picks the n-th entry of an array value.
                // Example: {{damage#1}}, with damage holding the array [10, 12], becomes 12.
                string pattern = @"\{\{([a-zA-Z0-9_\#]+)\}\}";
                System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                System.Text.RegularExpressions.MatchCollection matches = rx.Matches(description);

                foreach(System.Text.RegularExpressions.Match match in matches)
                {
                    var word = match.Groups[1].Value;
                    int numWord = 0;

                    if(word.IndexOf("#") > -1)
                    {
                        
                        string[] words = word.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                        if (words.Length > 1)
                        {
                            word = words[0];
                            // A suffix that is not a number leaves numWord at 0, so the first
                            // array entry is used.
                            int.TryParse(words[1], out numWord);
                        }
                    }

                    string[] strArray = weaponConfig.GetSection(this.Name).GetStringArray(word);
                    
                    // For a non-array value, the plain string replaces the placeholder only when
                    // it is non-empty; otherwise the placeholder text stays in the description.
                    if (strArray.Length == 0)
                    {
                         
                        string newWord = weaponConfig.GetSection(this.Name).GetString(word, "");
                        if (!string.IsNullOrEmpty(newWord))
                        {
                            description = description.Replace("{{" + match.Groups[1].Value + "}}", newWord);
                        }
                    }

                    // An index past the end of the array leaves the placeholder unchanged.
                    if (strArray.Length > numWord)
                    {
                        description = description.Replace("{{" + match.Groups[1].Value + "}}", strArray[numWord]);
                    }
                }
                return description;
            } else
            {
                return section.GetString("description", "");
            }
        }

        /// <summary>
        /// Returns the config name key, an empty string when the section has no name, or the item
        /// name when the section is missing.
        /// </summary>
        public string GetTextNameKey()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);

            if (section == null) return this.Name;

            string key = section.GetString("name", "");

            return key;
        }
        public string GetTextName()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);

            if (section == null) return this.Name;

            string key = section.GetString("name", "");

            // Translates the config name key when one is set, otherwise the item name itself.
            return string.IsNullOrEmpty(key) ? TranslationsDataBase.GetString(this.Name) : TranslationsDataBase.GetString(key);
        }

        public Color GetColor()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);
            if (section == null) return Color.white;

            return section.GetOneStringColor("color", Color.white);
        }

        public string GetRareColor()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);
            if (section == null) return string.Empty;

            return section.GetString("rareColor", string.Empty);
        }

        public float GetFloat(string key)
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);
            if (section == null) return 0;

            return section.GetFloat(key, 0);
        }

        public bool IsQuest()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);
            if (section == null) return false;

            return section.GetBool("isQuest", false);
        }

        public string GetString(string key)
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);

            if (section == null) return "";

            return section.GetString(key, "");
        }

        public bool CanFire()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);
            if (section == null) return false;
            return section.GetBool("can_fire", false);
        }

        /// <summary>
        /// fire_result is a ';'-separated list of entries, each either "n&gt;item" or a plain
        /// "item" stored under key 1. Only the key-1 entry becomes a result, with count 1. Example:
        /// "a;2&gt;b" returns [a]. A missing section returns null and an empty value returns an
        /// empty array.
        /// </summary>
        public Item[] GetFireResult()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);
            if (section == null) return null;

            string fireResult = section.GetString("fire_result", "");
            if (string.IsNullOrEmpty(fireResult))
            {
                return new Item[0];
            } else
            {
                string[] fireResults = fireResult.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<int, string> results = new Dictionary<int, string>();
                for (int i = 0; i < fireResults.Length; i++)
                {
                    if (fireResults[i].IndexOf('>') > -1)
                    {
                        string[] splRes = fireResults[i].Split(new char[] { '>' }, StringSplitOptions.RemoveEmptyEntries);
                        results.Add(int.Parse(splRes[0]), splRes[1]);
                    }
                    else
                    {
                        results.Add(1, fireResults[i]);
                    }
                }

                List<Item> items = new List<Item>();

                if (results.Count > 0)
                {
                    items.Add(new Item(results[1], 1, null));
                }

                return items.ToArray();
            }
        }

        public int GetPrice()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);

            if (section == null)
                return 0;

            // Defaults to 4 when the section exists but has no price, and to 0 when there is no
            // section.
            return section.GetInt("price", 4);
        }

        public int GetFullPrice()
        {
            return GetPrice() * Count;
        }

        /// <summary>
        /// Half the price, rounded by Mathf.RoundToInt, which sends halves to the even number.
        /// Example: price 5 gives 2.5, which becomes 2; price 7 gives 3.5, which becomes 4.
        /// </summary>
        public int GetSellPrice()
        {
            return Mathf.RoundToInt(GetPrice() * 0.5f);
        }

        public int GetForgePrice()
        {
            // Fixed at 100 whatever the item is.
            return 100;
        }

        public int GetFullSellPrice()
        {
            return GetSellPrice() * Count;
        }

        /// <summary>
        /// Uses the same tag test as the weapon branch of GetDescription.
        /// </summary>
        public bool IsWeapon()
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", Name);

            if (section == null)
                return false;

            return section.GetString("tag", "") == "weapon" || section.GetString("tag", "") == "shooting_weapon";
        }
    }
}
