/*
 * Builds the tabbed quest journal. A controller wires a list on the left to a description and
 * reward panel on the right, and keeps them in step with QuestManager events. Added or loaded
 * quests become pooled list items, removed ones go back to the pool, and progress on the selected
 * quest redraws its details. Selection comes from clicks or the inventory D-pad through
 * UIQuestList.Select, which recolours the items and raises OnQuestSelected; the controller answers
 * by filling the description and the reward slots. Components are added at runtime to children
 * found by path, so the hierarchy names must match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using SydaVio.UI.Interfaces;
using UnityEngine;
using UnityEngine.UI;


namespace SydaVio.UI.Quest
{

    /// <summary>
    /// Visibility runs through a CanvasGroup on this object, which must be present; the window
    /// starts hidden because Awake ends with Toggle(false).
    /// </summary>
    public class UIQuestController : Services.MonoBehaviourService, ITabbedWindow
    {
        private UIQuestList         questList;
        private UIQuestDescription  questDescription;
        private UIQuestRewardList   questRewardList;

        private SydaVio.Services.Quest.Quest         currentQuest;

        public bool isVisible;

        public void Awake()
        {

            // Children are found by path, and the reward list sits inside the description area.
            questList           = transform.FindChild("LeftPanel/List/QuestList").gameObject.AddComponent<UIQuestList>();
            questDescription    = transform.FindChild("RightPanel/DiscPlace").gameObject.AddComponent<UIQuestDescription>();
            questRewardList     = transform.FindChild("RightPanel/DiscPlace/QuestReward").gameObject.AddComponent<UIQuestRewardList>();

            questList.OnQuestSelected += OnQuestSelected;

            // Added and loaded quests take the same path into the list, while completion has an
            // empty handler.
            GameController.Service<SydaVio.Services.Quest.QuestManager>().OnQuestAdded += OnQuestAdded;
            GameController.Service<SydaVio.Services.Quest.QuestManager>().OnQuestComplete += OnQuestComplete;
            GameController.Service<SydaVio.Services.Quest.QuestManager>().OnQuestRemoved += OnQuestRemoved;
            GameController.Service<SydaVio.Services.Quest.QuestManager>().OnQuestLoaded += OnQuestLoaded;
            GameController.Service<SydaVio.Services.Quest.QuestManager>().OnQuestProgress += OnQuestProgress;
            Toggle(false);
        }

        public override void Update()
        {

            // D-pad down moves the selection forward and up moves it back, wrapping at the ends;
            // this is polled whether or not the window is visible.
            if(GameController.instance.inputService.DPadDawnWasPressed("inventory")) {
                questList.MoveSelection(1);
            }
            if(GameController.instance.inputService.DPadUpWasPressed("inventory")) {
                questList.MoveSelection(-1);
            }

        }

        public void Toggle(bool flag) {
            var canvGroup = GetComponent<CanvasGroup>();
            // Alpha, interactable and blocksRaycasts change together, so a hidden window neither
            // shows nor takes clicks.
            canvGroup.alpha = flag ? 1 : 0;
            canvGroup.interactable = flag;
            canvGroup.blocksRaycasts = flag;

            isVisible = flag;

        }

        private void OnQuestProgress(SydaVio.Services.Quest.Quest quest) {
            // Only the quest shown in the description is refreshed, by selecting it again, which
            // rebuilds both the description and the rewards.
            if (currentQuest != null && currentQuest == quest) {
                OnQuestSelected(quest);
            }
        }

        private void OnQuestLoaded(SydaVio.Services.Quest.Quest quest) {
            questList.AddQuest(quest);
        }

        private void OnQuestSelected(SydaVio.Services.Quest.Quest quest) {
            questDescription.SetupQuest(quest);
            currentQuest = quest;
            questRewardList.ShowRewards(quest);
        }




        private void OnQuestRemoved(SydaVio.Services.Quest.Quest quest) {
            questList.RemoveQuest(quest);
        }

        private void OnQuestComplete(SydaVio.Services.Quest.Quest quest) {
            

        }

        private void OnQuestAdded(SydaVio.Services.Quest.Quest quest) {
            questList.AddQuest(quest);
        }

        /// <summary>
        /// Closing is never vetoed.
        /// </summary>
        bool ITabbedWindow.RequestClose() {
            return true;
        }

        bool ITabbedWindow.Close() {
            Toggle(false);
            return true;
        }

        bool ITabbedWindow.Open() {
            Toggle(true);
            return true;
        }
    }


    /// <summary>
    /// Shows a quest's header, then its description followed by one dash-prefixed line per
    /// objective.
    /// </summary>
    public class UIQuestDescription : MonoBehaviour {

        private Text header;
        private Text description;

        public void Awake() {
            header = transform.FindChild("HeaderQuest").FindChild("QiestName").GetComponent<Text>();
            description = transform.FindChild("QuestDescription").GetComponent<Text>();
            // Starts empty until a quest is selected.
            Clear();
        }

        public void Clear() {
            header.text = "";
            description.text = "";
        }

        public void SetupQuest(SydaVio.Services.Quest.Quest quest) {
            header.text = quest.GetHeader();
            // For example, description "Find food" with objectives "Hunt" and "Gather" renders as
            // the lines "Find food", "-Hunt" and "-Gather".
            var s = new StringBuilder();
            s.AppendLine(quest.GetDescription());
            foreach (var stc in quest.GetObjectives()) {
                s.AppendLine("-"+stc.GetObjectiveText());
            }

            description.text = s.ToString();
        }
    }



    /// <summary>
    /// Holds one pooled item per quest as a child of this transform; child order gives the
    /// selection index.
    /// </summary>
    public class UIQuestList : MonoBehaviour
    {
        public delegate void QuestSelectedDelegate(SydaVio.Services.Quest.Quest quest);

        public QuestSelectedDelegate OnQuestSelected;

        public ObjectPool itemPool;

        public int currentIndex;

        public void Awake()
        {
            // The pool lives on a sibling named QuestListItem, whose first child is the item
            // template. The template gets UIQuestListItem before Setup because AddQuest and
            // RemoveQuest look that component up on items.
            itemPool = transform.parent.FindChild("QuestListItem").gameObject.AddComponent<ObjectPool>();
            itemPool.transform.GetChild(0).gameObject.AddComponent<UIQuestListItem>();
            itemPool.Setup(itemPool.transform.GetChild(0).gameObject, 10);



        }

        public void AddItem(GameObject gameObject) {
            gameObject.GetComponent<RectTransform>().SetParent(transform);
        }

        public GameObject AddQuest(SydaVio.Services.Quest.Quest quest) {
            var item = itemPool.Fetch(true);
            item.GetComponentInChildren<Text>().text = quest.GetHeader();
            item.transform.position = Vector3.zero;
            // Parenting the item here is what makes it countable by childCount and selectable by
            // index.
            item.GetComponent<RectTransform>().SetParent(transform);
            item.GetComponent<UIQuestListItem>().SetupQuest(quest);
            item.GetComponent<UIQuestListItem>().Select(false);

            // The first quest added to an empty list is selected at once, which raises
            // OnQuestSelected.
            if(transform.childCount == 1)
                Select(0);

            return item;
        }

        public void RemoveQuest(SydaVio.Services.Quest.Quest quest) {
            // Only the first item whose quest matches is released; a quest that is not in the list
            // is ignored.
            var questItems = GetComponentsInChildren<UIQuestListItem>().Where(x => x.currentQuest == quest).ToArray();
            if(questItems.Length > 0)
               RemoveItem(questItems[0].gameObject);
        }

        public void RemoveItem (GameObject item) {
            for (int i = 0; i < transform.childCount; i++) {
                var child = transform.GetChild(i).gameObject;

                if(child == item) {
                    itemPool.Release(child);
                }
            }
        }

        /// <summary>
        /// Wraps around: with 3 children, -1 from index 0 gives 2, and +1 from index 2 gives 3,
        /// which resets to 0.
        /// </summary>
        public void MoveSelection(int change) {
            if(transform.childCount > 0) {
               currentIndex+=change;
               if(currentIndex <0) currentIndex = transform.childCount - 1;
                            if(currentIndex>=transform.childCount) currentIndex = 0;
              Select(currentIndex);
            }
        }

        public void Select(int idx) {
            // Every item is greyed first, then the one at idx turns white and its quest goes to
            // listeners. idx must be below childCount. currentIndex changes only in MoveSelection,
            // not here.
            GetComponentsInChildren<UIQuestListItem>().ToList().ForEach(x => x.Select(false));

            var item = transform.GetChild(idx).GetComponent<UIQuestListItem>();
            item.Select(true);
            if(OnQuestSelected != null) {
                OnQuestSelected(item.currentQuest);
            }
        }

        /// <summary>
        /// Reached by SendMessage from UIQuestListItem.OnPointerDown, carrying the item's sibling
        /// index.
        /// </summary>
        public void OnClickItem(int idx) {
            Select(idx);

        }
    }

    /// <summary>
    /// One list row: it remembers its quest, shows selection through text colour and forwards
    /// pointer presses to its parent list.
    /// </summary>
    public class UIQuestListItem : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler
    {
        public SydaVio.Services.Quest.Quest currentQuest;

        public void Awake()
        {
            Select(false);
        }

        public void SetupQuest(SydaVio.Services.Quest.Quest quest)
        {
            currentQuest = quest;
        }

        public void Select(bool flag) {
            Text text = GetComponentInChildren<Text>();
            text.color = flag ? Color.white : Color.gray;

        }
        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            
            // SendMessage by name reaches UIQuestList.OnClickItem on the parent. The sibling index
            // is the same index that Select uses.
            transform.parent.SendMessage("OnClickItem", transform.GetSiblingIndex());
        }

        public void OnFetch()
        {
            gameObject.SetActive(true);
        }

        public void OnRelease()
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// One reward slot that shows an item's icon, count and name, and hides itself when given null.
    /// </summary>
    public class UIQuestReward : MonoBehaviour {
        Image icon;
        Text count;
        Text nameText;

        public void Awake() {
            // Needs children named itemIcon, itemCount and itemName.
            icon = transform.FindChild("itemIcon").GetComponent<Image>();
            count = transform.FindChild("itemCount").GetComponent<Text>();
            nameText = transform.FindChild("itemName").GetComponent<Text>();
        }

        public void Toggle(bool flag) {
            gameObject.SetActive(flag);
        }

        public void Setup(Item item) {

            if(item == null) {
                Toggle(false);
               return;
            }

            Toggle(true);
            icon.sprite = item.GetItemIconForInventory();
            count.text = item.Count.ToString();
            nameText.text = item.Name;
        }
    }

    public class UIQuestRewardList : MonoBehaviour {

        UIQuestReward[] questRewards;


        /// <summary>
        /// Turns each direct child into a reward slot; the slots are then gathered and all start
        /// hidden.
        /// </summary>
        public void Awake() {
            for (int i = 0; i < transform.childCount; i++) {
                transform.GetChild(i).gameObject.AddComponent<UIQuestReward>();
            }
            questRewards = GetComponentsInChildren<UIQuestReward>();
            for (int i = 0; i < questRewards.Length; i++) {
                questRewards[i].Toggle(false);
            }
        }

        public void ShowRewards (SydaVio.Services.Quest.Quest quest) {
            ShowRewards(quest.GetRewards());
        }

        public void HideRewards() {
            for (int i = 0; i < questRewards.Length; i++) {
                questRewards[i].Setup(null);
            }
        }

        public void ShowRewards(Item[] rewards) {

            // Every slot is hidden first, so a quest with fewer rewards leaves nothing behind from
            // the previous quest.
            for (int i = 0; i < questRewards.Length; i++) {
                questRewards[i].Setup(null);
            }

            // Rewards fill slots by index and need no more rewards than slots. For example, 3
            // rewards over 4 slots fill slots 0 to 2 and leave slot 3 hidden.
            for (int i = 0; i < rewards.Length; i++) {
                questRewards[i].Setup(rewards[i]);
            }
        }

    }

}
