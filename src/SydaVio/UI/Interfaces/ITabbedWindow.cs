/*
 * Tab window contract with open, close and close-request operations, each returning a bool.
 */
namespace SydaVio.UI.Interfaces
{
    public interface ITabbedWindow
    {
        bool RequestClose();

        bool Close();

        bool Open();
    }
}
