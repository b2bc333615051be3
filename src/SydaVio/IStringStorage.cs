/*
 * Looks up strings by key, with a default for missing keys.
 */
namespace SydaVio
{
    public interface IStringStorage
    {
        bool IsKeyExists(string key);
        string GetString(string key, string defaultValue = "");
    }
}
