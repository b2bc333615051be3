using UnityEngine.UI;
using UnityEngine;
using SydaVio.Code.Crafting;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using SydaVio.Skills;

namespace SydaVio.UI.Craft
{
    public class UICraftWindowCamp : UICraftWindow
    {
    }
}
