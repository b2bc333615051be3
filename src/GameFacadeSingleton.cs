using goliath.core.databases;

// The game's asset facade: bundles and textures loaded from the data folder, cached until destroyed.
public class GameFacadeSingleton
{
    /// <summary>
    /// Created lazily on first access and reused afterwards, so every caller shares the same bundle
    /// and texture databases.
    /// </summary>
    private static GameFacadeSingleton instance;

    // A room config to open straight from the main menu (a debug start), empty for the normal start.
    public static string PreloadPOI;

    public readonly BundleDatabase bundleDatabase = new BundleDatabase();
    public readonly TextureDatabase textureDatabase = new TextureDatabase();
    public CharacterGear characterGear = new CharacterGear();

    public static GameFacadeSingleton Instance
    {
        get { return instance ?? (instance = new GameFacadeSingleton()); }
    }
}
