using UnityEngine;

// Global shader values set from config: textures by their path under the game root.
public static class ShaderUtils
{
    public static void SetGlobalTexture(string name, string path)
    {
        // A null or empty path leaves the current global texture unchanged.
        if (!string.IsNullOrEmpty(path))
        {
            Shader.SetGlobalTexture(name, GameFacadeSingleton.Instance.textureDatabase.GetTexture(path));
        }
    }

    public static void SetGlobalFloat(string name, float value)
    {
        Shader.SetGlobalFloat(name, value);
    }

    public static void SetGlobalColor(string name, Color value)
    {
        Shader.SetGlobalColor(name, value);
    }
}
