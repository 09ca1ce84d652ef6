/// <summary>
/// Enumerations for asset handling: how bundles are split, the environment, when assets load, how
/// an asset changed, where it comes from, its type and the preferred bundle source.
/// </summary>
public enum AssetBundleStrategy
{
    ALL_IN_ONE,
    BY_ASSET_TYPE,
    BY_KEY_PREFIX
}

public enum AssetEnvironment
{
    EDITOR,
    DEV,
    TEST,
    LIVE
}

public enum AssetLoadBehaviour
{
    PRELOAD_ALL,
    LOAD_ON_DEMAND
}

public enum AssetModificationType
{
    NONE,
    MOVED,
    DELETED
}

public enum AssetSources
{
    LOCAL_PATH,
    RESOURCE_FOLDER,
    LOCAL_ASSET_BUNDLE,
    REMOTE_ASSET_BUNDLE,
    NONE
}

public enum AssetTypes
{
    PREFAB,
    AUDIO,
    TEXTURE,
    SPRITE
}

public enum PreferredAssetSources
{
    DEFAULT,
    LOCAL_BUNDLE,
    REMOTE_BUNDLE
}
