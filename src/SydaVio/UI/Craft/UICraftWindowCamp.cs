/*
 * Declares a camp craft window that adds nothing to its UICraftWindow base.
 */
using UnityEngine.UI;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;

namespace SydaVio.UI.Craft
{
    public class UICraftWindowCamp : UICraftWindow
    {
    }
}
