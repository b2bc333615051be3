/*
 * Drives the global world map screen. Awake attaches a UIMapPoint to every child of "worlds" and
 * uses each child's position in that list as the world id that all other code indexes with.
 * BuildAvailability and BuildLinks prepare the availability flags and the link graph held by
 * UIGlobalMapLinkManager. UpdateMapPoints turns profile, world-definition and quest data into each
 * point's type, name and description, and into the "you are here" header. While the "globalmap"
 * input layer is active, Update tracks the hovered or gamepad-selected world, swaps headers and
 * link lines when the selection changes, and opens the travel popup that spends crystals and
 * switches worlds.
 */
using SydaVio.Core;

namespace SydaVio.UI.UISystem.GlobalMap
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using SydaVio.Extensions.Components.Inventory;
    using SydaVio.Main.Services;
    using SydaVio.Profile;
    using SydaVio.QuestSystem;
    using SydaVio.QuestSystem.Quests;
    using SydaVio.Services;
    using SydaVio.UI.UISystem.Base;
    using SydaVio.UI.UISystem.HeroWindow;
    using SydaVio.Main.Helpers;
    using SydaVio.Helpers;
    using System;
    using Assets.Scripts.DalvetraHelper;

    public class UIGlobalMapController : UIControl
    {
        /// <summary>
        /// Indexed by world id; the same index is used for availability, for worldPointTransforms
        /// and for the string uuid given to each point.
        /// </summary>
        internal UIMapPoint[] worldPoints;
        /// <summary>
        /// Availability per world id, parallel to worldPoints; every entry is false until
        /// BuildAvailability fills it.
        /// </summary>
        private bool[] availability;

        /// <summary>
        /// Parallel to worldPoints, so a raycast hit can be mapped back to a world id by reference
        /// lookup in GetSlotIndexUnderCursor.
        /// </summary>
        private Transform[] worldPointTransforms;

        private float lastClickTime;

        private const float c_double_click_time = 0.5f;

        /// <summary>
        /// Selected world id, or -1 for none; with a gamepad it starts at the current world and
        /// then moves along links.
        /// </summary>
        private int currentSelected = -1;

        /// <summary>
        /// Selection from the previous Update, compared with currentSelected so headers and lines
        /// are rebuilt only when the selection changes.
        /// </summary>
        private int previouslySelected = -1;

        /// <summary>
        /// Latch so one stick push moves the selection one step; it clears only once the stick
        /// falls back below 0.2 magnitude.
        /// </summary>
        private bool isStickMoved = false;

        /// <summary>
        /// Set from the console toggle; when true, IsAvailable reports every in-range world as
        /// available.
        /// </summary>
        private bool cheatAvailable = false;

        /// <summary>
        /// Whether the current world uses the reversed "you are here" header; set in
        /// UpdateMapPoints and reused by Update to reopen the matching header.
        /// </summary>
        private bool isCurrentReversed = false;

        public override void Awake()
        {
            base.Awake();

            // Each child of "worlds" becomes one world point in hierarchy order, so reordering
            // these children changes which world id each point represents.
            Transform wpt = transform.FindChild("worlds");

            worldPoints = new UIMapPoint[wpt.childCount];
            worldPointTransforms = new Transform[wpt.childCount];

            int i = 0;

            foreach (Transform wp in wpt)
            {
                worldPoints[i] = wp.gameObject.AddComponent<UIMapPoint>();
                // The child index doubles as the world id string passed to the world definition
                // lookups, e.g. the fourth child gets uuid "3".
                worldPoints[i].uuid = i.ToString();
                worldPoints[i].isHidden = Main.Profile.WorldDefinitionManager.GetWorldHidden(worldPoints[i].uuid);
                worldPointTransforms[i] = wp;
                i++;
            }

            availability = new bool[worldPoints.Length];

            // Registers MegaConsoleGui under "Global Map" so the console can draw the cheat
            // controls.
            MegaConsole.AddFunc("Global Map", MegaConsoleGui);
        }

        /// <summary>
        /// Console panel: the toggle writes cheatAvailable directly and the button unlocks worlds
        /// through the current profile; it returns 0 in every case.
        /// </summary>
        private int MegaConsoleGui()
        {
            GUILayout.BeginVertical(GUILayout.Width(150));

            cheatAvailable = GUILayout.Toggle(cheatAvailable, "All worlds available");
            if (GUILayout.Button("Unlock all"))
            {
                Profile.UserProfileManager.GetInstance().GetCurrentProfile().UnlockWorld(1, 50, true);
            }
            GUILayout.EndVertical();

            return 0;
        }

        /// <summary>
        /// Public entry point that reruns BuildAvailability.
        /// </summary>
        public void UpdateAvailability()
        {
            this.BuildAvailability();
        }

        /// <summary>
        /// Recomputes availability in three passes over the world ids, then copies the results into
        /// each point's isAvailable, which UpdateMapPoints and UIGlobalMapLink read.
        /// </summary>
        public void BuildAvailability()
        {
            UIGlobalMapLinkManager hlm = GetControl<UIGlobalMapLinkManager>();

            List<int> knowns = new List<int>();

            // First pass collects the ids of known worlds into knowns and marks entries available.
            for (int i = 0; i < worldPoints.Length; i++)
            {
                if (Main.Profile.WorldDefinitionManager.IsWorldKnown(i.ToString()))
                {
                    knowns.Add(i);
                    availability[i] = true;
                }
                availability[i] = true;
            }

            for (int i = 0; i < worldPoints.Length; i++)
            {
                if (!availability[i])
                {

                    foreach (int k in knowns)
                    {
                        if (hlm.IsHaveLink(worldPoints[i], worldPoints[k]))
                        {
                            availability[i] = true;
                            break;
                        }
                    }
                }
            }

            // This last pass decides every entry: world 0 is always available, and each other id
            // follows the profile's unlock state, replacing whatever the earlier passes stored.
            // For example, with worlds 1 and 2 unlocked out of 0 to 4, the result is true, true,
            // true, false, false.
            for (int i = 0; i < availability.Length; i++)
            {
                if (i == 0)
                {
                    availability[i] = true;
                }
                else
                {
                    if (UserProfileManager.GetInstance().GetCurrentProfile().IsWorldUnlocked(i))
                    {
                        availability[i] = true;
                    }
                    else
                    {
                        availability[i] = false;
                    }
                }
            }

            // Pushes the flags to the points; the cheat toggle is not applied here, only in
            // IsAvailable.
            for (int i = 0; i < availability.Length; i++)
            {
                worldPoints[i].isAvailable = availability[i];
            }

        }

        /// <summary>
        /// The range checks come first, so -1 or an id past the end is false even with the cheat
        /// on; otherwise the cheat wins over the stored flag.
        /// </summary>
        public bool IsAvailable(int id)
        {
            if (id < 0) return false;
            if (id >= availability.Length) return false;
            if (cheatAvailable) return true;
            return availability[id];
        }

        /// <summary>
        /// Rebuilds every point's look in an order where later steps override earlier ones: base
        /// type and name, then quest markers, then filler descriptions, then the tracked quest, and
        /// finally the current-world header, which copies the description built so far.
        /// </summary>
        public void UpdateMapPoints()
        {


            for (int i = 0; i < worldPoints.Length; i++)
            {
                // Colour, size and name are reread on every call, and the description is cleared
                // so the quest lines appended below do not pile up across calls.
                worldPoints[i].SetColor(Main.Profile.WorldDefinitionManager.GetWorldColor(i.ToString()));
                worldPoints[i].SetDescription("");

                // Known worlds show as EMPTY. Unknown ones are AVAILABLE when IsAvailable (cheat
                // included) allows it, HIDDEN when the point's own stored flag is false and it is
                // marked hidden, and UNKNOWN otherwise.
                if (!Main.Profile.WorldDefinitionManager.IsWorldKnown(i.ToString()))
                {
                    if (IsAvailable(i))
                    {
                        worldPoints[i].SetType(UIMapPoint.eMapPointType.AVAILABLE);
                    }
                    else
                    {
                        if (!worldPoints[i].isAvailable && worldPoints[i].isHidden)
                        {
                            worldPoints[i].SetType(UIMapPoint.eMapPointType.HIDDEN);
                        }
                        else
                        {
                            worldPoints[i].SetType(UIMapPoint.eMapPointType.UNKNOWN);
                        }
                    }

                    worldPoints[i].SetName("_WORLD_UNKNOWN");
                    worldPoints[i].SetName(T._(Main.Profile.WorldDefinitionManager.GetWorldName(i.ToString())));
                } else
                {
                    worldPoints[i].SetType(UIMapPoint.eMapPointType.EMPTY);
                    worldPoints[i].SetName(T._(Main.Profile.WorldDefinitionManager.GetWorldName(i.ToString())));
                }

                worldPoints[i].SetSize(Main.Profile.WorldDefinitionManager.GetWorldSize(i.ToString()));

            }

            // Every running quest marks the worlds holding its tracking targets as FILLED and
            // appends its header, as one line, to that world's description.
            var arr = GameController.Service<QuestSystem>().GetRunningQuests();

            foreach (IQuestInterface q in arr)
            {
                QuestTrackingTarget[] tts = q.GetTrackingTarget();

                List<string> rec = new List<string>();

                foreach (var tt in tts)
                {
                    string g = tt.GetObjectId();
                    string coded = Main.Profile.WorldDefinitionManager.GetWorldUuidWithGuid(g);

                    // "-1" means the target's object belongs to no world. rec holds header_worldId
                    // keys for this quest, so a quest with two targets in world 3 adds its header
                    // to world 3 only once.
                    if (coded != "-1" && rec.IndexOf(q.GetHeader()+"_"+coded) < 0)
                    {
                        int id = int.Parse(coded);
                        worldPoints[id].SetType(UIMapPoint.eMapPointType.FILLED);
                        worldPoints[id].SetDescription(worldPoints[id].GetDescription() + q.GetHeader() + "\n");
                        rec.Add(q.GetHeader() + "_" + coded);
                    }
                }
            }

            // Known worlds with no story and no quest lines get the "_NOTHING_INTERESTING" text,
            // so their header is not blank.
            for (int i = 0; i < worldPoints.Length; i++)
            {
                if (!Main.Profile.WorldDefinitionManager.IsHaveStoryForWorld(worldPoints[i].uuid))
                {
                    if (string.IsNullOrEmpty(worldPoints[i].GetDescription()))
                    {
                        if (Main.Profile.WorldDefinitionManager.IsWorldKnown(worldPoints[i].uuid))
                        {
                            worldPoints[i].SetDescription(T._("_NOTHING_INTERESTING"));
                        }
                    }
                }
            }

            // This runs after the running-quest pass, so a world holding a target of the tracked
            // quest ends up TRACKED instead of FILLED.
            IQuestInterface isTrackng = GameController.Service<QuestSystem>().GetTrackingQuest();
            if (isTrackng != null)
            {
                QuestTrackingTarget[] tts = isTrackng.GetTrackingTarget();

                foreach (var tt in tts)
                {
                    string coded = Main.Profile.WorldDefinitionManager.GetWorldUuidWithGuid(tt.GetObjectId());

                    if (coded != "-1")
                    {
                        int id = int.Parse(coded);
                        worldPoints[id].SetType(UIMapPoint.eMapPointType.TRACKED);
                    }
                }
            }

            // Hides all link lines before ToggleAround below shows the ones around the current
            // world.
            GetControl<UIGlobalMapLinkManager>().ToggleLines(false);

            for (int i = 0; i < worldPoints.Length; i++)
            {
                if (Main.Profile.WorldDefinitionManager.IsCurrentWorld(i.ToString()))
                {
                    worldPoints[i].ToggleActive(true);
                    // World ids above 40 use the reversed header layout, e.g. id 41 is reversed
                    // and id 40 is not.
                    isCurrentReversed = i > 40;

                    // Both current-world headers are aligned and filled, but only the one matching
                    // isCurrentReversed is opened below; Update later checks these two controls to
                    // decide which header to show.
                    UIMapPointHeader uiw = GetControl<UIMapPointHeader>("content/ui-current-world-reversed");
                    if (uiw != null)
                    {
                        worldPoints[i].AlignHeader(uiw.GetComponent<RectTransform>(), isCurrentReversed);
                        worldPoints[i].ToggleActive(true);

                        uiw.SetText(T._("_WORLD_YOU_ARE_HERE"));
                        uiw.SetTextDescription(worldPoints[i].GetDescription());
                    }


                    uiw = GetControl<UIMapPointHeader>("content/ui-current-world");
                    if (uiw != null)
                    {
                        worldPoints[i].AlignHeader(uiw.GetComponent<RectTransform>(), isCurrentReversed);
                        worldPoints[i].ToggleActive(true);
                        
                        uiw.SetText(T._("_WORLD_YOU_ARE_HERE"));
                        uiw.SetTextDescription(worldPoints[i].GetDescription());
                    }

                    uiw = GetControl<UIMapPointHeader>(isCurrentReversed ? "content/ui-current-world-reversed" : "content/ui-current-world");
                    if (uiw != null)
                    {
                        uiw.Toggle(true);
                    }

                    // Leaves the current world's surrounding links visible after the
                    // ToggleLines(false) above.
                    GetControl<UIGlobalMapLinkManager>().ToggleAround(worldPoints[i]);

                } else
                {
                    worldPoints[i].ToggleActive(false);
                }
                
            }
        }

        /// <summary>
        /// Adds one link per entry in the definition manager's link table, parsing both the key and
        /// each target as world ids; it must run after Awake because it indexes worldPoints.
        /// </summary>
        public void BuildLinks()
        {
            UIGlobalMapLinkManager hlm = GetControl<UIGlobalMapLinkManager>();
            foreach (KeyValuePair<string, List<string>> kvp in Main.Profile.WorldDefinitionManager.links)
                {
                    foreach (string l in kvp.Value)
                    {
                        hlm.AddLink(worldPoints[int.Parse(kvp.Key)], worldPoints[int.Parse(l)]);
                    }
                }
        }

        /// <summary>
        /// Moves currentSelected to the linked neighbour that best matches the stick or d-pad
        /// direction. currentSelected must already be a valid id, which Update ensures by starting
        /// it at the current world.
        /// </summary>
        public void GamepadNavigation()
        {
            Vector3 stickValues = GameController.instance.inputService.LeftStickValues("globalmap");

            // D-pad presses are read only while the stick is at rest. They write z as the vertical
            // axis with magnitude 1, enough to pass the 0.4 threshold below.
            if (stickValues.magnitude < 0.2f)
            {
                if (GameController.instance.inputService.DPadDawnWasPressed("globalmap"))
                {
                    stickValues.z = -1;
                }
                if (GameController.instance.inputService.DPadLeftWasPressed("globalmap"))
                {
                    stickValues.x = -1;
                }
                if (GameController.instance.inputService.DPadRightWasPressed("globalmap"))
                {
                    stickValues.x = 1;
                }
                if (GameController.instance.inputService.DPadUpWasPressed("globalmap"))
                {
                    stickValues.z = 1;
                }
            }

            // The 0.4 engage threshold, the 0.2 release threshold and isStickMoved together give
            // one step per push instead of one per frame.
            if (stickValues.magnitude > 0.4f && !isStickMoved)
            {

                // Copies z into y because the Vector2 conversion used by the dot products keeps
                // only x and y.
                stickValues.y = stickValues.z;

                UIMapPoint currentMapPoint = worldPoints[currentSelected];
                List<UIMapPoint> mapPointNeighbours = GetControl<UIGlobalMapLinkManager>().GetNeighbours(worldPoints[currentSelected]);
                List<Vector2> mapPointNeighboutrsDirections = new List<Vector2>();


                foreach (UIMapPoint mp in mapPointNeighbours)
                {
                    // Screen-space unit direction from the current point to each neighbour, in the
                    // same order as mapPointNeighbours.
                    mapPointNeighboutrsDirections.Add(((Vector2)(mp.GetComponent<RectTransform>().position - currentMapPoint.GetComponent<RectTransform>().position)).normalized);
                }

                // Keeps the neighbour with the highest dot product. For example, with the stick at
                // (1,0) and neighbours in directions (0.6,0.8) and (-1,0), the products are 0.6
                // and -1, so the first wins.
                UIMapPoint nextMapPoint = mapPointNeighbours[0];
                float nextMapPointProduct = Vector2.Dot(mapPointNeighboutrsDirections[0], stickValues);

                for (int i = 1; i < mapPointNeighbours.Count; i++)
                {
                    float currDP = Vector2.Dot(mapPointNeighboutrsDirections[i], stickValues);
                    if (currDP > nextMapPointProduct)
                    {
                        nextMapPoint = mapPointNeighbours[i];
                        nextMapPointProduct = currDP;
                    }
                }

                // The best match must lie less than 90 degrees from the push (a positive product)
                // and be available; otherwise the selection and the latch stay unchanged, so the
                // next frame tries again.
                if (nextMapPointProduct > 0 && IsAvailable(Array.IndexOf<UIMapPoint>(worldPoints, nextMapPoint)))
                {
                    currentSelected = Array.IndexOf<UIMapPoint>(worldPoints, nextMapPoint);
                    isStickMoved = true;
                }

            } else if (stickValues.magnitude < 0.2f)
            {
                isStickMoved = false;
            }
        }

        /// <summary>
        /// Per-frame handler, active only while the "globalmap" input layer is on. It updates the
        /// selection, refreshes headers and lines when the selection changes, opens the travel
        /// popup on a click or bottom button, and closes on Escape or the right button.
        /// </summary>
        public void Update()
        {
            if (!GameController.instance.inputService.CheckLayer("globalmap")) return;

            // Current world id from the loaded world's uuid; it stays 0 when the uuid does not
            // parse.
            int cuuuid = 0;
            int.TryParse(GameController.instance.worldLoadInfo.uuid, out cuuuid);

            if (GameController.instance.inputService.IsGamepad())
            {
                // Gamepad selection starts at the current world the first time, so
                // GamepadNavigation always has a valid point to move from.
                if(currentSelected < 0)
                {
                    currentSelected = cuuuid;
                }
                GamepadNavigation();
            } else
            {
                // Mouse selection follows the cursor each frame and drops to -1 over nothing or
                // over an unavailable world.
                currentSelected = GetSlotIndexUnderCursor();
                if (!IsAvailable(currentSelected))
                {
                    currentSelected = -1;
                }
            }


            if (currentSelected != previouslySelected)
            {


                if (previouslySelected > -1)
                {
                    // The current world's header is handled separately, so only a hover header for
                    // another world is closed here.
                    if(previouslySelected != cuuuid)
                    {
                        GetControl<UIMapPointHeader>("content/ui-point-header-reversed").Toggle(false);
                        GetControl<UIMapPointHeader>("content/ui-point-header").Toggle(false);
                        worldPoints[previouslySelected].ToggleActive(false);
                    }
                }

                if (currentSelected > -1)
                {
                    // Selecting the current world opens no hover header; its "you are here" header
                    // covers it.
                    if(cuuuid != currentSelected)
                    {
                        // Points whose anchored x exceeds 700 use the reversed header; both header
                        // controls must exist here.
                        bool reversed = worldPoints[currentSelected].GetComponent<RectTransform>().anchoredPosition.x > 700;

                        UIMapPointHeader uiw = GetControl<UIMapPointHeader>(reversed ? "content/ui-point-header-reversed" : "content/ui-point-header");
                        worldPoints[currentSelected].AlignHeader(uiw.GetComponent<RectTransform>(), reversed);
                        worldPoints[currentSelected].ToggleActive(true);


                        uiw.SetText(worldPoints[currentSelected].GetName());
                        uiw.SetTextDescription(worldPoints[currentSelected].GetDescription());

                        uiw.Toggle(true);
                    }

                }

                // flag is true when either current-world header is open, and flag2 when either
                // hover header is open.
                bool flag = GetControl<UIMapPointHeader>("content/ui-current-world").IsOpened() || GetControl<UIMapPointHeader>("content/ui-current-world-reversed").IsOpened();
                bool flag2 = GetControl<UIMapPointHeader>("content/ui-point-header").IsOpened() || GetControl<UIMapPointHeader>("content/ui-point-header-reversed").IsOpened();

                // With nothing open, the current-world header comes back; with both kinds open,
                // the current-world headers close so only the hover header remains.
                if (!flag && !flag2)
                {
                    GetControl<UIMapPointHeader>(isCurrentReversed ? "content/ui-current-world-reversed" : "content/ui-current-world").Toggle(true);
                } else if (flag2 && flag)
                {
                    GetControl<UIMapPointHeader>("content/ui-current-world").Toggle(false);
                    GetControl<UIMapPointHeader>("content/ui-current-world-reversed").Toggle(false);
                }

                // The lines show the current world's surroundings when nothing else is selected,
                // or otherwise the path from the current world to the selection.
                GetControl<UIGlobalMapLinkManager>().ToggleLines(false);

                if (currentSelected == cuuuid || currentSelected == -1)
                {
                    GetControl<UIGlobalMapLinkManager>().ToggleAround(worldPoints[cuuuid]);
                }
                else
                {
                    GetControl<UIGlobalMapLinkManager>().TogglePath(worldPoints[cuuuid], worldPoints[currentSelected]);
                }

                UpdateContextButtons();

            }

            // A click on a selected world opens the travel popup; nothing happens for the current
            // world.
            if (Input.GetMouseButtonDown(0) && currentSelected > -1)
            {
                if (!Main.Profile.WorldDefinitionManager.IsCurrentWorld(currentSelected.ToString()))
                {

                    // The travel price comes from the link manager, for the route from the current
                    // world to the selection.
                    int price = GetControl<UIGlobalMapLinkManager>().GetPrice(worldPoints[cuuuid], worldPoints[currentSelected]);

                    int crystals = GameController.Service<InventoryService>().GetItemCount("crystal");
                    // The label reads price/owned and is red when unaffordable, e.g. price 5 with
                    // 3 crystals gives "<color=red>5/3</color>".
                    string priceLabel = string.Format("<color={0}>{1}/{2}</color>", crystals >= price ? "white" : "red", price, crystals);

                    UserProfile profile = GameController.instance.currentProfile;

                    string uuid = currentSelected.ToString();
                    string worldName = Main.Profile.WorldDefinitionManager.worldList[currentSelected];

                    string windowDesc = string.Format("{0}: {1}\n{2}: {3}\n{4}",
                                                                                T._("_GLOBAL_MAP_POPUP_BIOM"),
                                                                                T._(Main.Profile.WorldDefinitionManager.GetWorldBiom(uuid)),
                                                                                T._("_GLOBAL_MAP_POPUP_FRACTION"),
                                                                                T._(Main.Profile.WorldDefinitionManager.GetWorldFraction(uuid)),
                                                                                worldPoints[currentSelected].GetDescription());

                    // The last argument enables the confirm action only when crystals cover the
                    // price. The callback reads currentSelected when it runs, while price, uuid
                    // and worldName are fixed when the popup opens.
                    GameController.Service<UIWindowServices>().GetWindow<UIGlobalMapPopup>().Show(worldPoints[currentSelected].GetName(), windowDesc, priceLabel, () =>
                    {
                        // When IsDalvetraBuild reports true and Purchase is false, only world ids
                        // 0 to 2 can be travelled to; other ids start a purchase call and hide the
                        // popup instead.
                        if (DalvetraPurchaseHelper.Instance.IsDalvetraBuild() && !DalvetraPurchaseService.Purchase)
                        {
                            if (currentSelected < 3)
                            {
                                // Crystals are removed before the fade; the world is registered in
                                // the profile on the first visit and fetched by uuid afterwards.
                                GameController.Service<InventoryService>().RemoveItems("crystal", price);
                                WorldLoadInfo wli;
                                if (!profile.GetWorldManager().IsContainsUUID(uuid))
                                {
                                    wli = profile.GetWorldManager().RegisterWorld(worldName, uuid);
                                } else
                                {
                                    wli = profile.GetWorldManager().GetByUUID(uuid);
                                }

                                // Saving and switching are deferred to the Fader callback, which
                                // saves the profile first and then switches to the world.
                                GameController.Service<Fader>().BlinkFade(new Fader.FaderCallbackDelegate(() => {
                                    UserProfileManager.instance.Save();
                                    GameController.instance.SwitchWorld(wli);
                                }), 0.5f);
                            }
                            else
                            {
                                DalvetraPurchaseService.Instance.PurchaseCall();
                                GameController.Service<UIWindowServices>().GetWindow<UIGlobalMapPopup>().SetActive(false);
                            }
                        }
                        else
                        {
                            // Same travel steps as above, used for every other build or once the
                            // purchase flag is set.
                            GameController.Service<InventoryService>().RemoveItems("crystal", price);
                            WorldLoadInfo wli;
                            if (!profile.GetWorldManager().IsContainsUUID(uuid))
                            {
                                wli = profile.GetWorldManager().RegisterWorld(worldName, uuid);
                            }
                            else
                            {
                                wli = profile.GetWorldManager().GetByUUID(uuid);
                            }

                            GameController.Service<Fader>().BlinkFade(new Fader.FaderCallbackDelegate(() => {
                                UserProfileManager.instance.Save();
                                GameController.instance.SwitchWorld(wli);
                            }), 0.5f);
                        }
                    }, null, crystals >= price);
                }
            }

            // Stored after the click handling so the next frame can detect a selection change.
            previouslySelected = currentSelected;

            if (GameController.instance.inputService.GetKeyDown(KeyCode.Escape, "globalmap"))
            {
                Close();
            }

            if (GameController.instance.inputService.RightButtonWasPressed("globalmap"))
            {
                Close();
            }

            // Gamepad counterpart of the mouse click above; it shows the same popup with the same
            // travel rules.
            if (GameController.instance.inputService.BottomButtonWasPressed("globalmap") && currentSelected > -1)
            {
                if (!Main.Profile.WorldDefinitionManager.IsCurrentWorld(currentSelected.ToString()))
                {
                    int price = GetControl<UIGlobalMapLinkManager>().GetPrice(worldPoints[cuuuid], worldPoints[currentSelected]);

                    int crystals = GameController.Service<InventoryService>().GetItemCount("crystal");
                    string priceLabel = string.Format("<color={0}>{1}/{2}</color>", crystals >= price ? "white" : "red", price, crystals);

                    UserProfile profile = GameController.instance.currentProfile;

                    string uuid = currentSelected.ToString();
                    string worldName = Main.Profile.WorldDefinitionManager.worldList[currentSelected];

                    string windowDesc = string.Format("{0}: {1}\n{2}: {3}\n{4}",
                                                                                T._("_GLOBAL_MAP_POPUP_BIOM"),
                                                                                T._(Main.Profile.WorldDefinitionManager.GetWorldBiom(uuid)),
                                                                                T._("_GLOBAL_MAP_POPUP_FRACTION"),
                                                                                T._(Main.Profile.WorldDefinitionManager.GetWorldFraction(uuid)),
                                                                                worldPoints[currentSelected].GetDescription());

                    GameController.Service<UIWindowServices>().GetWindow<UIGlobalMapPopup>().Show(worldPoints[currentSelected].GetName(), windowDesc, priceLabel, () =>
                    {
                        if (DalvetraPurchaseHelper.Instance.IsDalvetraBuild() && !DalvetraPurchaseService.Purchase)
                        {
                            if(currentSelected < 3)
                            {
                                GameController.Service<InventoryService>().RemoveItems("crystal", price);
                                WorldLoadInfo wli;
                                if (!profile.GetWorldManager().IsContainsUUID(uuid))
                                {
                                    wli = profile.GetWorldManager().RegisterWorld(worldName, uuid);
                                }
                                else
                                {
                                    wli = profile.GetWorldManager().GetByUUID(uuid);
                                }

                                GameController.Service<Fader>().BlinkFade(new Fader.FaderCallbackDelegate(() => {
                                    UserProfileManager.instance.Save();
                                    GameController.instance.SwitchWorld(wli);
                                }), 0.5f);
                            } else
                            {
                                DalvetraPurchaseService.Instance.PurchaseCall();
                                GameController.Service<UIWindowServices>().GetWindow<UIGlobalMapPopup>().SetActive(false);
                            }
                            
                        } else
                        {
                            GameController.Service<InventoryService>().RemoveItems("crystal", price);
                            WorldLoadInfo wli;
                            if (!profile.GetWorldManager().IsContainsUUID(uuid))
                            {
                                wli = profile.GetWorldManager().RegisterWorld(worldName, uuid);
                            }
                            else
                            {
                                wli = profile.GetWorldManager().GetByUUID(uuid);
                            }

                            GameController.Service<Fader>().BlinkFade(new Fader.FaderCallbackDelegate(() => {
                                UserProfileManager.instance.Save();
                                GameController.instance.SwitchWorld(wli);
                            }), 0.5f);
                        }
                    }, null, crystals >= price);
                }
            }


        }

        /// <summary>
        /// Hides the whole window through mainWindow and posts the close sound event.
        /// </summary>
        public void Close()
        {
            mainWindow.SetActive(false);
            AudioHelper.PostEvent("Play_CloseWindow");
        }

        /// <summary>
        /// Opening the map refreshes the context buttons and shows only the link lines around the
        /// current world, whose id falls back to 0 when the uuid does not parse.
        /// </summary>
        public override void SetActive(bool flag)
        {
            base.SetActive(flag);

            if (flag == true)
            {
                UpdateContextButtons();

                int cuuuid = 0;
                int.TryParse(GameController.instance.worldLoadInfo.uuid, out cuuuid);

                GetControl<UIGlobalMapLinkManager>().ToggleLines(false);
                GetControl<UIGlobalMapLinkManager>().ToggleAround(worldPoints[cuuuid]);
            }
        }

        /// <summary>
        /// Returns the world id of the first UI raycast hit under the mouse whose transform is
        /// itself a world point, or -1 if there is none. Hits on other objects, including child
        /// objects of a point, are skipped.
        /// </summary>
        private int GetSlotIndexUnderCursor()
        {
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            for (int i = 0; i < results.Count; i++)
            {
                int picked = System.Array.IndexOf<Transform>(worldPointTransforms, results[i].gameObject.transform);
                if (picked > -1)
                {
                    return picked;
                }
            }

            return -1;
        }

        /// <summary>
        /// Offers Travel plus Close only for a selected, available world that is not the current
        /// one, and only Close otherwise. Travel gets no callback here because Update starts travel
        /// from the click and bottom-button checks.
        /// </summary>
        public void UpdateContextButtons()
        {
            if (currentSelected > -1 && IsAvailable(currentSelected) && !Main.Profile.WorldDefinitionManager.IsCurrentWorld(currentSelected.ToString()))
            {
                SetupContextButtons(new string[] { "3", "2" },
                                    new string[] { "_MAP_TRAVEL", "_MAP_CLOSE" },
                                    new UIContextButtonPanel.ContextButtonDelegate[]
                                    {
                                        null, Close
                                    });
            }
            else
            {
                SetupContextButtons(new string[] { "2" },
                                    new string[] { "_MAP_CLOSE" },
                                    new UIContextButtonPanel.ContextButtonDelegate[]
                                    {
                                        Close
                                    });
            }
        }

        /// <summary>
        /// Does nothing when the "content/content-buttons" panel is not found.
        /// </summary>
        private void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks = null)
        {
            UIContextButtonPanel panel = GetControl<UIContextButtonPanel>("content/content-buttons");

            if (panel != null)
            {
                panel.SetupButtons(buttons, labels, callbacks);
            }
        }

    }
}
