/*
 * Crafting window service that connects the tab bar, the recipe list, the detail pane and the
 * craft button. Selecting a tab loads that building's recipes from CraftService into the list.
 * Selecting a recipe updates the detail pane and enables the button only when the recipe can be
 * crafted. Craft consumes the ingredients, delivers the result and then refreshes the selection
 * and the counts. While the window is visible, Update handles pad and keyboard navigation and
 * closes the window when the player walks away from where it was opened.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using SydaVio.Core;
using SydaVio.Components;
using SydaVio.Components.Character;
using SydaVio.Main.UI.Craft;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using SydaVio.Services.Craft;

namespace SydaVio.UI.Craft {
  public class UICraftWindow : MonoBehaviourService {
    /// <summary>
    /// Name of the input frame pushed while the window is open; all of the window's button checks
    /// are made against this layer.
    /// </summary>
    public const string input_layer = "craftwindow";

    private UIRecipeList recipeList;
    private UICraftTabs  craftTabs;
    private UICraftDescription craftDescription;
    private Text buildingText;
    private UICraftButton craftButton;

    private bool isVisible;
    private CraftRecipe currentRecipe;
    private Vector3 openPosition;

    /// <summary>
    /// The order of these steps matters. The OnTabSelect handler must be attached before
    /// craftTabs.Select(0), because that call is what fills the recipe list for the first tab.
    /// Toggle(false) then starts the window hidden.
    /// </summary>
    public void Awake() {
      craftDescription = transform.FindChild("contents/right").gameObject.
        AddComponent<UICraftDescription>();
      craftDescription.SetupRecipe(null);

      craftButton = transform.FindChild("craftbutton").gameObject.
        AddComponent<UICraftButton>();
      craftButton.OnCraftButtonClick += new UICraftButton.CraftButtonDelegate(
          this.OnCraftButtonClick
          );

      recipeList = transform.FindChild("contents/left/leftcontents").
        gameObject.AddComponent<UIRecipeList>();
      recipeList.OnSelectRecipe += new UIRecipeList.SelectRecipeDelegate(
          this.OnSelectRecipe
          );

      craftTabs = transform.FindChild("tabs").gameObject.
        AddComponent<UICraftTabs>();

      buildingText = transform.FindChild("contents/left/filters/filtername").
        GetComponentInChildren<Text>();

      craftTabs.OnTabSelect += new UICraftTabs.TabSelectionDelegate(
          this.OnTabSelect
          );

      craftTabs.Select(0);      
      Toggle(false);

      // Unlocking a recipe re-raises the current tab, which rebuilds the list so the new recipe
      // appears. This also resets the filter to "All" and selects the top item.
      GameController.Service<CraftService>().OnRecipeUnlocked +=
        new CraftService.RecipeUnlockedDelegate(this.OnRecipeUnlocked);
    }

    private void OnRecipeUnlocked(string building, CraftRecipe recipe) {
      craftTabs.Refresh();
    }

    private void OnCraftButtonClick() {
      Craft();
    }

    /// <summary>
    /// Does nothing unless a recipe is selected and GetPossibleCraftCount is above zero.
    /// </summary>
    public void Craft() {
      if(currentRecipe != null && currentRecipe.GetPossibleCraftCount() > 0) {
        if(currentRecipe.GetPossibleCraftCount() > 0) {
          foreach(Item i in currentRecipe.GetRequireItems()) {
            GameController.Service<InventoryService>().RemoveItems(
                i.Name,
                i.Count
                );
          }
        }

        // The result is delivered in one of three ways. An "instrument" goes to the hand container
        // in player slot 0 and locks the recipe. A result from the "mechmaker" tab creates a
        // player slot. Anything else adds one item to the "inventory" container.
        if(currentRecipe.GetResultItem(false).Tag == "instrument") {
          GameController.instance.playerEntity.GetComponent<PlayerManager>().
            GetSlot(0).GetComponent<PlayerHandContainer>().AddInstrument(
                currentRecipe.GetResultItem(false).Name
                );
          currentRecipe.Lock();
        } else { 
          if(craftTabs.GetBuilding() == "mechmaker") {
            // add mecha to the field
            GameController.instance.playerEntity.GetComponent<PlayerManager>().
              CreateSlot(currentRecipe.GetResultItem(false).Name, false);
          } else {
            GameController.Service<InventoryService>().AddItem(
                currentRecipe.GetResultItem(false).Name,
                1,
                null,
                "inventory",
                true,
                true
                );
          }
        }
        // After CraftService is notified, the recipe is reselected so the button state and
        // ingredient counts reflect the reduced inventory.
        GameController.Service<CraftService>().OnCraftItem(
            currentRecipe.GetResultItem(false).Name
            );

        // update current selected recipe
        this.OnSelectRecipe(currentRecipe);
        recipeList.UpdateCounts();
      }
    }

    /// <summary>
    /// The input frame is pushed only when opening from a non-interactable state, so repeated
    /// Toggle(true) calls push it once. Closing always removes the frame. The CanvasGroup then
    /// hides the window, blocks interaction and stops raycasts.
    /// </summary>
    public void Toggle(bool flag) {
      CanvasGroup craftGUI = GetComponent<CanvasGroup>();

      if(flag && !craftGUI.interactable) {
        GameController.instance.inputService.PushFrame(input_layer);
      } else if(!flag) {
        GameController.instance.inputService.RemoveFrame(input_layer);
      }

      craftGUI.alpha = flag ? 1 : 0;
      craftGUI.interactable = flag;
      craftGUI.blocksRaycasts = flag;
      isVisible = flag;
    }

    /// <summary>
    /// The button is active only when at least one craft is possible. A null recipe, which
    /// UIRecipeList sends before every selection, disables it and hides the detail pane.
    /// </summary>
    private void OnSelectRecipe(CraftRecipe recipe) {
      if(recipe == null) craftButton.SetActive(false);
      else craftButton.SetActive(recipe.GetPossibleCraftCount() > 0);
        

      craftDescription.SetupRecipe(recipe);
      currentRecipe = recipe;
    }

    public void OnFilterClick() {
      recipeList.NextFilter();
    }

    /// <summary>
    /// The tab label is lower-cased to pick the CraftService database, and shown upper-cased as the
    /// building title.
    /// </summary>
    private void OnTabSelect(string tab) {
      recipeList.SetupItems(GameController.Service<CraftService>().
          GetDatabase(tab.ToLower()).GetRecipes());
      buildingText.text = tab.ToUpper();
    }

    /// <summary>
    /// Processes nothing while the window is hidden.
    /// </summary>
    public override void Update() {
      if(!isVisible) return;

      // The point of opening the crafting table was too far, closing....
      if(Vector3.Distance(GameController.instance.playerEntity.transform.position,
            openPosition) > 8f) {
        Toggle(false);
      }

      if(GameController.instance.inputService.LeftBumperWasPressed(input_layer)) {
        craftTabs.MoveTab(-1);
      }

      if(GameController.instance.inputService.RightBumperWasPressed(input_layer)) {
        craftTabs.MoveTab(1);
      }

      // Down steps the list by -1 and up by +1, because UIRecipeList orders its items so that a
      // lower index is further down the screen.
      if(GameController.instance.inputService.DPadDawnWasPressed(input_layer) ||
          Input.GetKeyDown(KeyCode.DownArrow)) {
        recipeList.MoveList(-1);
      }

      if(GameController.instance.inputService.DPadUpWasPressed(input_layer) ||
          Input.GetKeyDown(KeyCode.UpArrow)) {
        recipeList.MoveList(1);
      }

      if(GameController.instance.inputService.TopButtonWasPressed(input_layer)) {
        recipeList.NextFilter();
      }

      // Escape is read on the "ignore" layer instead of input_layer.
      if(GameController.instance.inputService.RightButtonWasPressed(input_layer) ||
          GameController.instance.inputService.GetKeyDown(
            KeyCode.Escape, "ignore")) {
        Toggle(false);
      }

      if(GameController.instance.inputService.BottomButtonWasPressed(input_layer)) {
        Craft();
      }
    }
    
    public void ShowTab(string craftCategory) {
      craftTabs.Select(craftCategory);
    }

    public void SetupOpenPosition(Vector3 vector3) {
      this.openPosition = vector3;
    }
  }
}
