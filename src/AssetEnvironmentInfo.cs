/// <summary>
/// Plain data record for one asset environment: its remote bundle server, path, version query and
/// bucket name, the asset sources to use and the bundle strategy.
/// </summary>
public class AssetEnvironmentInfo {
    public AssetEnvironment Environment;
    public string RemoteBundleServer;
    public string RemoteBundlePath;
    public string RemoteBundleVersionQuery;
    public string RemoteS3BucketName;
    public AssetSources DefaultAssetSource;
    public AssetSources LocalAssetSource;
    public AssetSources RemoteAssetSource;
    public AssetBundleStrategy AssetBundleStrategy;
}
