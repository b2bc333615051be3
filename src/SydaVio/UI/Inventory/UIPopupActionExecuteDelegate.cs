/*
 * Parameterless callback type for executing an inventory popup action.
 */
namespace SydaVio.UI.Inventory
{
    public delegate void UIPopupActionExecuteDelegate();
}
