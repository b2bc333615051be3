/*
 * Pooled section header in the recipe list; the name stored by Setup is what UIRecipeList matches
 * filters and item placement against.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.Craft {
  public class UICraftListCategory : MonoBehaviour {
    public string categoryName = "";

    public void Setup(string text) {
      categoryName = text;
      // Only the displayed label is upper-cased; categoryName keeps the original case, so filter
      // comparisons use the unchanged text.
      this.GetComponentInChildren<Text>().text = text.ToUpper();
    }

    public void OnFetch() {
      gameObject.SetActive(true);
    }

    public void OnRelease() {
      gameObject.SetActive(false);
    }
  }
}
