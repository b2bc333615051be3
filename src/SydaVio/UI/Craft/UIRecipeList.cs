/*
 * Builds and drives the scrollable recipe list, with category headers and recipe rows taken from
 * two object pools. SetupItems rebuilds everything for one recipe set. The filter list is "All"
 * followed by the sorted category names. ApplyFilter shows the matching rows and rebuilds
 * filteredItems, ordered so that the last index is the topmost visible row. Select, MoveList and
 * the scrolling helpers work on that ordering and report the chosen recipe through OnSelectRecipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using SydaVio;
using SydaVio.Core;
using SydaVio.Main.UI.Craft;
using SydaVio.Services.Craft;

namespace SydaVio.UI.Craft {
  public class UIRecipeList : MonoBehaviour {
    /// <summary>
    /// Every pooled object currently in the list, both headers and recipe rows. Clear returns these
    /// to their pools.
    /// </summary>
    private List<GameObject> listItems = new List<GameObject>();
    /// <summary>
    /// Only the recipe rows that are shown, sorted by descending sibling index, so index Count-1 is
    /// the row nearest the top.
    /// </summary>
    private List<UICraftListItem> filteredItems = new List<UICraftListItem>();
    private List<string> filterList = new List<string>();

    private ScrollRect scrollRect;
    private Transform listTransform;
    private int currentSelectedId = 0;

    private ObjectPool craftItemPool;
    private ObjectPool craftCategoryPool;

    private int currentFilter;
    private Text filterText;

    public void Awake() {
      scrollRect = GetComponentInChildren<ScrollRect>();
      listTransform = transform.FindChild("listmask/list");
      filterText = transform.parent.FindChild("filters/filterselect").
        GetComponentInChildren<Text>();

      // Each pool uses the first child of its template object as the prototype and prepares 10
      // instances.
      craftCategoryPool = transform.FindChild("category_item").
        gameObject.AddComponent<ObjectPool>();
      craftCategoryPool.transform.GetChild(0).gameObject.AddComponent<
        UICraftListCategory>();
      craftCategoryPool.Setup(
        craftCategoryPool.transform.GetChild(0).gameObject, 
          10);

      craftItemPool = transform.FindChild("craft_item").gameObject.
        AddComponent<ObjectPool>();
      craftItemPool.transform.GetChild(0).gameObject.
        AddComponent<UICraftListItem>();
      craftItemPool.Setup(
          craftItemPool.transform.GetChild(0).gameObject,
          10
          );

      transform.parent.FindChild("filters/filterselect").gameObject.
        AddComponent<UIFilterSelect>();
    }

    public event SelectRecipeDelegate OnSelectRecipe;

    public void Update() {
      if(Input.GetKeyDown(KeyCode.F)) {
        this.NextFilter();
      }
    }

    /// <summary>
    /// Cycles through filterList. With ["All","a","b"], moving on from index 2 gives 3 and wraps to
    /// 0. SetupItems must have filled the list first.
    /// </summary>
    public void NextFilter() {
      currentFilter++;
      if(currentFilter >= filterList.Count) {
        currentFilter = 0;
      }
      this.ApplyFilter(filterList[currentFilter]);
      filterText.text = filterList[currentFilter].ToUpper();
    }

    public void UpdateCounts() {
      foreach(GameObject o in listItems) {
        UICraftListItem item = o.GetComponent<UICraftListItem>();
        if(item != null) {
          item.UpdateCount();
        }
      }
    }

    /// <summary>
    /// Hidden recipes are dropped first. Category headers are placed in sorted order, and each
    /// recipe row is then inserted just below its header. Resetting currentFilter to 0 makes "All"
    /// the active filter, so every row stays visible.
    /// </summary>
    public void SetupItems(CraftRecipe[] recipes) {
      this.Clear();
      this.filteredItems.Clear();
      currentFilter = 0;

      recipes = recipes.Where(x => x.IsVisible()).ToArray();
      // setup categories

      List<string> categories = recipes.Select(x => x.GetCategory()).
        Distinct().OrderBy(x => x).ToList();
      this.filterList.AddRange(categories);
      this.filterList.Insert(0, "All");

      // Headers must exist before any AddItem call, because rows are positioned relative to them.
      foreach(string c in categories) {
        GameObject category = craftCategoryPool.Fetch(true);
        category.GetComponent<UICraftListCategory>().Setup(c);

        listItems.Add(category);

        category.transform.position = Vector3.zero;
        category.GetComponent<RectTransform>().SetParent(listTransform);
      }

      foreach(CraftRecipe recipe in recipes) {
        filteredItems.Add(this.AddItem(recipe));
      }

      // apply -1 so we get the child index in reverse, and be able to filter
      // by the child we actually see on screen
      filteredItems = filteredItems.OrderBy(x => -x.transform.GetSiblingIndex()).
        ToList();

      filterText.text = filterList[currentFilter];
      // Selecting the last index selects the topmost row and scrolls to the top of the list.
      Select(filteredItems.Count - 1);
    }

    public void ApplyFilter(string filter) {
      this.filteredItems.Clear();
      // Everything is hidden first, and only the matching headers and rows are then re-enabled.
      // "All" matches every object.
      this.listItems.ForEach(x => x.SetActive(false));

      this.listItems.Where(x => {
        if(filter == "All") return true;
        else {
          UICraftListItem item = x.GetComponent<UICraftListItem>();
          UICraftListCategory category = x.GetComponent<UICraftListCategory>();

          if(item != null) {
            return item.GetCategory() == filter;
          } else return category.categoryName == filter;
        }
      }).ToList().ForEach(x => {
        if(x.GetComponent<UICraftListItem>() != null) {
          filteredItems.Add(x.GetComponent<UICraftListItem>());
        }

        x.SetActive(true);
      });

      filteredItems = filteredItems.OrderBy(x => -x.transform.GetSiblingIndex()).
        ToList();

      Select(filteredItems.Count - 1);
    }

    public void Clear() {
      this.filterList.Clear();
      this.listItems.ForEach(x => this.ReleaseObject(x));
      this.listItems.Clear();
    }

    /// <summary>
    /// The row is placed directly after its category header, so within a category each later recipe
    /// appears above the ones added earlier. A row whose category has no header is not parented or
    /// tracked in listItems, but it is still returned.
    /// </summary>
    public UICraftListItem AddItem(CraftRecipe recipe) {
      GameObject go = craftItemPool.Fetch(true);
      go.GetComponent<UICraftListItem>().Setup(recipe);
      go.transform.position = Vector3.zero;

      for(int i = 0; i < this.listItems.Count; i++) {
        UICraftListCategory category = this.listItems[i].GetComponent<
          UICraftListCategory>();
        if(category != null && category.categoryName == recipe.GetCategory()) {
          int idx = category.transform.GetSiblingIndex();

          go.GetComponent<RectTransform>().SetParent(listTransform);
          go.transform.SetSiblingIndex(idx + 1);
          listItems.Add(go);
        
          break;
        }
      }

      return go.GetComponent<UICraftListItem>();
    }

    /// <summary>
    /// The pool is chosen by whether the object carries a category component.
    /// </summary>
    public void ReleaseObject(GameObject gameObject) {
      if(gameObject.GetComponent<UICraftListCategory>()) {
        this.craftCategoryPool.Release(gameObject);
      } else {
        this.craftItemPool.Release(gameObject);
      }
    }

    /// <summary>
    /// Wraps around within filteredItems. With 5 rows, moving -1 from index 0 lands on 4, the top
    /// row.
    /// </summary>
    public void MoveList(int change) {
      if(filteredItems.Count == 0) return;

      currentSelectedId += change;

      if(currentSelectedId < 0)
        currentSelectedId = filteredItems.Count - 1;
      if(currentSelectedId >= filteredItems.Count)
        currentSelectedId = 0;

      Select(currentSelectedId);
    }

    /// <summary>
    /// Returns true only when both computed edges of the child lie strictly between the scroll
    /// view's lower and upper bounds.
    /// </summary>
    public bool IsScrollVisibleTransform(Transform childTransform) {
      RectTransform childRect = childTransform.GetComponent<RectTransform>();
      float top = Mathf.Abs(childRect.position.y - (childRect.rect.height) / 2);
      float bottom = Mathf.Abs(childRect.position.y + (childRect.rect.height) / 2);

      RectTransform scrollRectTransform =
        scrollRect.GetComponent<RectTransform>();
      float height = scrollRectTransform.rect.height;

      float scrollerTop = scrollRectTransform.position.y - height / 2;
      float scrollerBottom = scrollRectTransform.position.y + height / 2;

      return bottom > scrollerTop && bottom < scrollerBottom &&
        top > scrollerTop && top < scrollerBottom;
    }

    /// <summary>
    /// forceZero jumps to the very top (a normalized position of 1). Otherwise nothing changes if
    /// the row is already visible. When it is not, each edge's distance from the top of the
    /// content, minus the layout's top padding, becomes 1 - distance/contentHeight, clamped to
    /// 0..1. Example: with contentHeight 1000, anchoredPosition.y -300, row height 40 and padding
    /// 10, distance is 310 and distanceBottom is 270, giving 0.69 and 0.73. Since 270 is below 500,
    /// the larger value, 0.73, is used.
    /// </summary>
    public void ScrollToTransform(Transform childTransform, bool forceZero = false) {
      if(forceZero) {
        scrollRect.verticalNormalizedPosition = 1f;
      } else {
        if(this.IsScrollVisibleTransform(childTransform)) return;

        RectTransform childRect = childTransform.GetComponent<RectTransform>();
        RectTransform scrollRectTransform =
          scrollRect.GetComponent<RectTransform>();
        RectTransform content = scrollRectTransform.GetChild(0).
          GetComponent<RectTransform>();

        float contentHeight = content.rect.height;

        float distance = Mathf.Abs(childRect.anchoredPosition.y - (childRect.rect.height) / 2) -
          listTransform.GetComponent<VerticalLayoutGroup>().padding.top;
        float distanceBottom = Mathf.Abs(childRect.anchoredPosition.y + (childRect.rect.height) / 2) -
          listTransform.GetComponent<VerticalLayoutGroup>().padding.top;

        float scroll = Mathf.Clamp01(1f - distance / contentHeight);
        float scrollBottom = Mathf.Clamp01(1f - distanceBottom / contentHeight);

        float scrollPercentage;
        if(distanceBottom < contentHeight / 2) {
          scrollPercentage = Mathf.Max(scroll, scrollBottom);
        } else {
          scrollPercentage = Mathf.Min(scroll, scrollBottom);
        }

        scrollRect.verticalNormalizedPosition = scrollPercentage;
      }
    }

    /// <summary>
    /// OnSelectRecipe is always raised with null first, and every row is deselected. An
    /// out-of-range id, including -1 from IndexOf, therefore leaves nothing selected.
    /// </summary>
    public void Select(int id) {
      if(OnSelectRecipe != null) OnSelectRecipe(null);

      listItems.ForEach(x => {
          UICraftListItem item = x.GetComponent<UICraftListItem>();
          if(item != null) {
            item.Select(false);
          }
      });

      if(id >= filteredItems.Count) return;
      if(id < 0) return;

      filteredItems[id].Select(true);
      currentSelectedId = id;
      
      // The scroll snaps to the top when the topmost row is chosen, and otherwise scrolls only as
      // far as needed.
      ScrollToTransform(filteredItems[id].transform, id == filteredItems.Count - 1);

      if(OnSelectRecipe != null) OnSelectRecipe(filteredItems[id].recipe);
    }

    /// <summary>
    /// A row not in filteredItems gives -1, which clears the selection.
    /// </summary>
    public void OnCraftItemClick(GameObject item) {
      Select(filteredItems.IndexOf(item.GetComponent<UICraftListItem>()));
    }

    public delegate void SelectRecipeDelegate(CraftRecipe recipe);
  }
}
