/*
 * Manages the row of crafting-building tabs. Each tab is highlighted by the alpha of its Image and
 * an Outline. Every selection raises OnTabSelect with the tab's lower-cased label, and
 * UICraftWindow uses that label to load a recipe database. Selection wraps at both ends when
 * stepping with MoveTab.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using SydaVio.Main.UI.Craft;

namespace SydaVio.UI.Craft {
  public class UICraftTabs : MonoBehaviour {
    public delegate void TabSelectionDelegate(string tab);
    public event TabSelectionDelegate OnTabSelect;
    
    private Transform[] tabs;
    private string[] tabNames;

    private int selectedTab;

    /// <summary>
    /// Every child except two is treated as a tab named "tab_0", "tab_1" and so on. Each tab's
    /// label is stored lower-cased so that string lookups and event arguments match regardless of
    /// case.
    /// </summary>
    public void Awake() {
      this.tabs = new Transform[this.transform.childCount - 2];
      this.tabNames = new string[this.tabs.Length];
     
      for(int i = 0; i < this.tabs.Length; i++) {
        this.tabs[i] = this.transform.FindChild("tab_" + i);
        this.tabNames[i] = this.tabs[i].GetComponentInChildren<Text>().
          text.ToLower();
        this.tabs[i].gameObject.AddComponent<UICraftTab>();
      }

      // At this point no listener is attached yet, so this only sets the highlight.
      this.Select(0);
    }

    private void UnselectAll() {
      foreach(Transform t in tabs) {
        t.GetComponent<Image>().canvasRenderer.SetAlpha(0f);
        t.GetComponentInChildren<Outline>().enabled = false;
      }
    }

    /// <summary>
    /// Wraps around at both ends. With 4 tabs, moving +1 from index 3 gives 4 and then 0; moving -1
    /// from index 0 gives -1 and then 3.
    /// </summary>
    public void MoveTab(int change) {
      selectedTab = selectedTab + change;

      if(selectedTab < 0)
        selectedTab = this.tabs.Length - 1;
      if(selectedTab >= this.tabs.Length)
        selectedTab = 0;

      Select(selectedTab);
    }

    public void Select(string tab) {
      Select(Array.IndexOf(this.tabNames, tab.ToLower()));
    }

    /// <summary>
    /// selectedTab is assigned after the event is raised, so a handler that calls GetBuilding
    /// during OnTabSelect still sees the previously selected tab.
    /// </summary>
    public void Select(int id) {
      this.UnselectAll();
      this.tabs[id].GetComponent<Image>().canvasRenderer.SetAlpha(1f);
      this.tabs[id].GetComponentInChildren<Outline>().enabled = true;

      if(OnTabSelect != null) {
        OnTabSelect(this.tabNames[id]);
      }

      selectedTab = id;
    }

    /// <summary>
    /// Re-raises OnTabSelect for the current tab, which makes listeners rebuild their view of it.
    /// </summary>
    public void Refresh() {
      Select(selectedTab);
    }

    public void OnTabClick(Transform tab) {
      Select(Array.IndexOf(this.tabs, tab));
    }

    public string GetBuilding() {
      return this.tabNames[selectedTab];
    }
  }
}
