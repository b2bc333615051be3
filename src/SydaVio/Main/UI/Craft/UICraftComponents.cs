/*
 * At Awake, turns every child of this object into a UICraftComponent slot. For a recipe, it fills
 * the slots in order with the recipe's required items and hides the slots left over.
 */
using System.Collections.Generic;

using UnityEngine;

using SydaVio.Services.Craft;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.UI.Craft;

namespace SydaVio.Main.UI.Craft
{
    public class UICraftComponents : MonoBehaviour
    {
        private UICraftComponent[] craftComponents;

        private Transform componentList;

        public void Awake()
        {
            componentList = transform;

            List<UICraftComponent> list = new List<UICraftComponent>();

            for (int i = 0; i < componentList.childCount; i++)
            {
                list.Add(componentList.GetChild(i).gameObject.AddComponent<UICraftComponent>());
            }

            craftComponents = list.ToArray();
        }

        public void SetupRecipe(CraftRecipe recipe)
        {
            // A null recipe leaves every slot exactly as it was.
            if (recipe != null)
            {
                Item[] require = recipe.GetRequireItems();

                for (int i = 0; i < craftComponents.Length; i++)
                {
                    // Example: 5 slots and 3 required items show slots 0 to 2 and hide slots 3 and
                    // 4. Required items beyond the slot count get no slot, because the loop runs
                    // over slots.
                    if (i < require.Length)
                    {
                        craftComponents[i].gameObject.SetActive(true);
                        craftComponents[i].SetupComponent(require[i]);
                    }
                    else
                    {
                        craftComponents[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
