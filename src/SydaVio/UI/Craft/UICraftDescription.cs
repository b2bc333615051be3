/*
 * Fills the right-hand detail pane of the craft window for one recipe: its result's name, its
 * description and its ingredient list. The pane's four sections are turned on or off together.
 * Passing null is how the pane is hidden when nothing is selected.
 */
using UnityEngine;
using UnityEngine.UI;

using SydaVio;
using SydaVio.Main.UI.Craft;
using SydaVio.Services.Craft;

namespace SydaVio.UI.Craft {
  public class UICraftDescription : MonoBehaviour {
    private Transform headerTransform;
    private Transform descriptionTranfsorm;
    private Transform componentsTransform;
    private Transform componentsListTransform;

    private Image headerIcon;
    private Text headerText;
    private Text descriptionText;

    private UICraftComponents craftComponents;

    /// <summary>
    /// Child paths are resolved once here. The recipe's ingredient rows are handled by a
    /// UICraftComponents added at run time to the "componentlist" child.
    /// </summary>
    public void Awake() {
      headerTransform = transform.FindChild("header");
      descriptionTranfsorm = transform.FindChild("description");
      componentsTransform = transform.FindChild("components");
      componentsListTransform = transform.FindChild("componentlist");

      headerText = transform.FindChild("header/header/Text").
        GetComponent<Text>();

      headerIcon = transform.FindChild("header/header/Icon").
        GetComponent<Image>();

      descriptionText = transform.FindChild("description/Text").
        GetComponent<Text>();

      craftComponents = transform.FindChild("componentlist").gameObject.
        AddComponent<UICraftComponents>();
    }

    /// <summary>
    /// A null recipe hides every section and leaves the previous texts in place. A non-null recipe
    /// shows the sections and rewrites the header, the description and the ingredient list.
    /// </summary>
    public void SetupRecipe(CraftRecipe recipe) {
      if(recipe != null) {
        headerTransform.gameObject.SetActive(true);
        descriptionTranfsorm.gameObject.SetActive(true);
        componentsTransform.gameObject.SetActive(true);
        componentsListTransform.gameObject.SetActive(true);

        // The header and description both come from the recipe's result item, fetched with the
        // argument false.
        headerText.text = recipe.GetResultItem(false).GetTextName();
        descriptionText.text = recipe.GetResultItem(false).GetDescription();

        craftComponents.SetupRecipe(recipe);
      } else {
        headerTransform.gameObject.SetActive(false);
        descriptionTranfsorm.gameObject.SetActive(false);
        componentsTransform.gameObject.SetActive(false);
        componentsListTransform.gameObject.SetActive(false);
      }
    }
  }
}
