using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prilalio.Events;

/**
* Loads asset bundles from a remote server into memory.
* 
* You must have one and only one AssetLoaded object per scene
* You must have add to your Prilalio.Events.QueuedEventManager.QueuedEventType all EventTypes you reference here.
*/
public class AssetLoader : MonoBehaviour
{
    /// <summary>
    /// Lazily filled from the scene on first access to Instance; the class comment requires exactly
    /// one AssetLoader per scene, otherwise FindObjectOfType may return any of them.
    /// </summary>
    private static AssetLoader _instance;
    public string Platform = "StandaloneWindows";
    public string RemoteBundleServer;
    public string RemoteBundlePath;
    public string RemoteBundleVersionQuery;
    public AssetEnvironmentInfo EnvironmentInfo;
    public AssetLoadBehaviour PreloadBehaviour;

    //Cached loaded bundles
    private Dictionary<string, AssetBundle> _loadedBundles = new Dictionary<string, AssetBundle>();

    //Cached loaded assets
    private Dictionary<string, Object> _loadedAssets = new Dictionary<string, Object>();


    //List of bundle to preload
    private List<string> _bundleNamesToLoad = new List<string>();
    /// <summary>
    /// Starts true so that a preload run fires AssetLoaderReady once, when the last queued bundle
    /// reports in; every path that raises AssetLoaderReady clears it first.
    /// </summary>
    private bool _waitingForPreload = true;

    public string LocalPath
    {
        get
        {
            // Relative folder built from the platform, for example "AssetBundles/Android/" once
            // Awake has set Platform.
            return string.Format("{0}{1}/", "AssetBundles/", Platform);
        }
    }

    public string RemotePath
    {
        get
        {
            // Note the argument order: the platform goes between server and path, so server "S",
            // path "P/" and platform "Android" give "SAndroidP/", not "SP/Android/".
            return string.Format("{0}{2}{1}/", RemoteBundleServer, RemoteBundlePath, Platform);
        }
    }

    public static AssetLoader Instance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed loader as null, so a later
            // access searches the scene again.
            if (_instance == null)
            {
                _instance = FindObjectOfType<AssetLoader>();
            }
            return _instance;
        }
    }

    public void Awake()
    {
        // Keeps the loader and its bundle caches alive across scene loads.
        DontDestroyOnLoad(this);

        // Overrides whatever Platform value was set in the inspector, so the default
        // "StandaloneWindows" is never used at runtime.
        Platform = "Android";
    }

    public void Begin()
    {
        // Subscribed before any load starts, so completions queued during this call are still
        // counted; OnDestroy removes the listener again.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.AssetBundleLoaded, OnLoadedBundle);
        
        // On-demand mode signals ready at once and never waits for bundles; any other mode waits
        // until every remote bundle has reported.
        if(PreloadBehaviour == AssetLoadBehaviour.LOAD_ON_DEMAND)
        {
            if (_waitingForPreload == true)
            {
                _waitingForPreload = false;
                Debug.Log("Asset Loader: Set not to wait for preload, skipping preload step.");
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.AssetLoaderReady);
            }
        }
        else
        {
            _waitingForPreload = true;
        }

        // The library must be initialized before its masterfile and indices are read below.
        AssetLibrary.Instance.Initialize();

        //Load all the bundles we are using
        if(AssetHelpers.GetBundleServerConfigFromMasterfile(AssetLibrary.Instance.MasterfileJSON, ref RemoteBundleServer, ref RemoteBundlePath, ref RemoteBundleVersionQuery ) == true)
        {
            // Bundle names are collected first and the downloads started afterwards, so the list
            // is complete before any completion event can shrink it.
            _bundleNamesToLoad = new List<string>();

            foreach (KeyValuePair<string, AssetIndex> kvp in AssetLibrary.Instance.AllIndices)
            {
                AssetIndex assetIndex = kvp.Value;

                string bundleName = assetIndex.DestinationPath;

                //Remote Bundles
                if (assetIndex.Source == AssetSources.REMOTE_ASSET_BUNDLE && _bundleNamesToLoad.Contains(bundleName) == false)
                {
                    _bundleNamesToLoad.Add(bundleName);
                }
                //Local bundles (debugging only)
                else if (assetIndex.Source == AssetSources.LOCAL_ASSET_BUNDLE && 
                        _bundleNamesToLoad.Contains(bundleName) == false &&
                        _loadedBundles.ContainsKey(bundleName) == false)
                {
                    // Local bundles load synchronously and are never added to the pending list, so
                    // they never hold back the ready signal.
                    LoadBundleFromFile(bundleName);
                }
            }

            foreach (string bundleName in _bundleNamesToLoad)
            {
                LoadBundleFromRemote(bundleName);
            }
        }

        //Checking if we are preloading on Start
        //If we have no remote bundles, and we are set to preload, we still need to trigger it so the game can go on
        if (_bundleNamesToLoad.Count == 0 && _waitingForPreload == true)
        {
            if(_waitingForPreload == true)
            {
                _waitingForPreload = false;
                Debug.Log("Asset Loader: this build does not use asset bundles, skipping preload.");
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.AssetLoaderReady);
            }
        }
    }

    public void Start()
    {
        Begin();
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.AssetBundleLoaded, OnLoadedBundle);
    }

    public string GetLocalPath(string bundleName)
    {
        // Hardcoded to "Android" rather than Platform, and the format puts a slash after a prefix
        // that already ends in one, so the result looks like "AssetBundles//Android/name".
        string platformSuffix = "Android";

        return string.Format("{0}/{1}/{2}", "AssetBundles/", platformSuffix, bundleName.ToLower());
    }

    public string GetPath(string bundleName)
    {
        // Bundle names are lower-cased to match the file names on the server.
        return System.IO.Path.Combine(RemotePath, bundleName.ToLower());
    }

    public AssetBundle GetBundle(string bundleName)
    {
        AssetBundle retVal = null;
        // Returns null for a bundle that was never loaded or failed to load.
        if (_loadedBundles.ContainsKey(bundleName) == true) {
            retVal = _loadedBundles[bundleName];
        }
        return retVal;
    }

    public void LoadBundleFromRemote(string bundleName)
    {
        // Only logs the version URL; the actual fetch happens in the coroutine.
        DebugBundleVersionString(bundleName);

        StartCoroutine(GetBundleVersion(bundleName));
    }

    public void LoadBundleFromFile(string bundleName)
    {
        string bundlePath = GetLocalPath(bundleName);

        // A bundle already in the cache is not reloaded, but the loaded event is still queued
        // below so listeners hear about it either way.
        if (_loadedBundles.ContainsKey(bundleName) == false)
        {
            AssetBundle localBundle = AssetBundle.LoadFromFile(bundlePath);
            
            if (localBundle == null)
            {
                Debug.LogError(string.Format("Failed to load asset bundle {0} from local path {1}", bundleName, bundlePath));
            }
            else
            {
                Debug.Log(string.Format("Loaded local asset bundle {0} from {1}", bundleName, bundlePath));
                _loadedBundles.Add(bundleName, localBundle);
            }
        }
        // Raised on failure as well, so a bad local bundle does not stall preload accounting.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.AssetBundleLoaded, "bundleName", bundleName);
    }

    private IEnumerator DownloadAndCacheBundle(string bundleName, string path, int hash)
    {
        //Waiting for caching system(?) to be finished
        while (!Caching.ready)
        {
            yield return null;
        }

        // The hash acts as the cache version: the same hash reuses the cached copy, and a
        // different one downloads again.
        using (WWW www = WWW.LoadFromCacheOrDownload(path, hash) )
        {
            yield return www;

            if (www.error != null)
            {
                Debug.LogError(string.Format("Error fetching asset bundle. Error: {0}, URL: {1}", www.error, www.url));
            }
            else
            {
                AssetBundle bundle = www.assetBundle;
                // Indexer assignment rather than Add, so a repeated download replaces the entry
                // instead of throwing on a duplicate key.
                _loadedBundles[bundleName] = bundle;
            }
            // Queued after both success and error, so a failed download still counts toward
            // preload completion.
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.AssetBundleLoaded, "bundleName", bundleName);
        }
    }
    
    private void OnLoadedBundle(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        //check preloadBundles to see if it was loaded
        string loadedBundleName = (string)args["bundleName"];

        // Events for bundles outside the pending list, such as local ones, do not change the list
        // but can still trigger the ready check.
        if(_bundleNamesToLoad.Contains(loadedBundleName) == true)
        {
            _bundleNamesToLoad.Remove(loadedBundleName);
            Debug.Log("Asset Loader: Preloaded bundle " + loadedBundleName);
        }

        //Notify we are ready to load assets on demmand
        if (_bundleNamesToLoad.Count == 0 && _waitingForPreload == true)
        {
            _waitingForPreload = false;
            Debug.Log("Asset Loader: Preloaded all bundles");
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.AssetLoaderReady);
        }
    }

    public void DebugBundleVersionString(string bundleName)
    {
        //Expecting bundleName to be lower cased by the build script
        string versionQuery = RemoteBundleVersionQuery;
        // Same URL building as GetBundleVersion; the version query template must contain "[0]",
        // which is replaced by this bundle URL.
        string versionPath = string.Format("{0}{1}{2}/{3}", RemoteBundleServer, RemoteBundlePath, Platform, bundleName);

        versionQuery = versionQuery.Replace("[0]", versionPath);

        Debug.Log(string.Format("Attempting to fetch bundle version info from {0}", versionQuery));
    }

    //We do a separate call to fetch the asset version, this way we can manage the caching ourselves
    private IEnumerator GetBundleVersion(string bundleName)
    {
        //Expecting bundleName to be lower cased by the build script
        string versionQuery = RemoteBundleVersionQuery;
        // The bundle name is not lower-cased here, unlike in GetPath, so the name must already be
        // lower-case.
        string versionPath = string.Format("{0}{1}{2}/{3}", RemoteBundleServer, RemoteBundlePath, Platform, bundleName);

        versionQuery = versionQuery.Replace("[0]", versionPath);

        Debug.Log(string.Format("Attempting to fetch bundle version info from {0}", versionQuery));

        using (WWW www = new WWW(versionQuery))
        {
            yield return www;

            if (www.error != null)
            {
                // The bundle is not downloaded, but it still reports loaded so preload can
                // complete, as with a failed download.
                Debug.LogError(string.Format("Error fetching asset bundle version info. Error: {0}, URL: {1}", www.error, www.url));
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.AssetBundleLoaded, "bundleName", bundleName);
            }
            else
            {
                // Used when the response has no VersionId; every such bundle then caches under
                // version 1 and is not downloaded again when it changes.
                int versionHash = 1;
                string oldVersion = "none";
                string newVersion = string.Empty;

                // One stored version per bundle, for example "ASSET_BUNDLE_VERSION_ui".
                string prefsKeyName = string.Format("ASSET_BUNDLE_VERSION_{0}", bundleName);

                //Load Old Version
                if(PlayerPrefs.HasKey(prefsKeyName) == true)
                {
                    oldVersion = PlayerPrefs.GetString(prefsKeyName);
                }

                //Get New Version String
                string pattern = @"<VersionId>(.*?)<\/VersionId>";
                System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(www.text, pattern);

                if (matches.Count > 0)
                {
                    newVersion = matches[0].Value;
                    newVersion = newVersion.Replace("<VersionId>", string.Empty);
                    newVersion = newVersion.Replace("</VersionId>", string.Empty);

                    //If the version string has not changed, don't even bother
                    string curtentVersion = newVersion == oldVersion ? oldVersion : newVersion;

                    //If the version string changed, calculate its new hash
                    versionHash = curtentVersion.GetHashCode();

                    //If new version, save it a player pref
                    if (curtentVersion != oldVersion)
                    {
                        PlayerPrefs.SetString(prefsKeyName, curtentVersion);
                        PlayerPrefs.Save();
                    }

                    Debug.Log(string.Format("Asset Bundle {0} currentVersion {1}, previous version {2}", bundleName, curtentVersion, oldVersion));
                }
                else
                {
                    Debug.LogWarning(string.Format("No Version info found for asset bundle {0}", bundleName));
                }

                // Downloads from the bundle URL itself, not from the version query URL.
                StartCoroutine(DownloadAndCacheBundle(bundleName, versionPath, versionHash));
            }
        }
    }

    //Any asset loaded from a bundle is cached after the first call. 
    //The assets loaded will not change until the app is restarted, 
    //so we keep that info cached to prevent long file seek times.

    public GameObject GetPrefabByKey(string key)
    {
        Object obj = GetAssetByKey<Object>(key);
        // A hard cast; an asset under this key that is not a GameObject throws
        // InvalidCastException.
        return obj != null ? (GameObject)obj : null;
    }

    public T GetPrefabByKey<T>(string key) where T : Component
    {
        Object obj = GetAssetByKey<Object>(key);
        // Returns null when the prefab lacks the component; the asset is loaded as Object and
        // cached, not as T.
        return obj != null ? ((GameObject)obj).GetComponent<T>() : null;
    }

    /// <summary>
    /// Successful lookups are cached by key for the rest of the app's life; failures are not
    /// cached, so each later call retries and logs again.
    /// </summary>
    public T GetAssetByKey<T>(string key) where T : Object
    {
        T asset = null;

        //1) Is this a cached asset? Otherwise Load it
        if (_loadedAssets.ContainsKey(key) == true)
        {
            // The cast throws when the same key was first cached as an incompatible type.
            return (T)_loadedAssets[key];
        }
        else
        {
            //Get its masterfile index
            AssetIndex index = AssetLibrary.Instance.GetIndexByKey(key);

            //Prefab found, now find its source
            if (index != null)
            {
                //1) Special cases we are in development mode
                if (index.Source == AssetSources.RESOURCE_FOLDER)
                {
                    asset = AssetHelpers.GetAssetFromResourceFolder<T>(index); 

                    if(asset == null) {
                        Debug.LogError(string.Format("Asset with the key {0} was not found in the resource folder at {1}", key, index.DestinationPath));
                    }
                }
                else if (index.Source == AssetSources.REMOTE_ASSET_BUNDLE || index.Source == AssetSources.LOCAL_ASSET_BUNDLE)
                {
                    // Bundles still downloading are not in the cache yet, so asking before
                    // AssetLoaderReady fails here.
                    if (_loadedBundles.ContainsKey(index.DestinationPath) == true)
                    {
                        AssetBundle assetBundle = _loadedBundles[index.DestinationPath];

                        if (assetBundle.Contains(index.FileName) == true)
                        {
                            asset = assetBundle.LoadAsset<T>(index.FileName);
                        }
                        else
                        {
                            Debug.LogError(string.Format("Asset with the key {0} and name {1} was not found in the assset bundle {2}", key, index.FileName, index.DestinationPath));
                        }
                    }
                    else
                    {
                        Debug.LogError(string.Format("Asset with the key {0} could not be loaded because the assset bundle {1} was not found", key, index.DestinationPath));
                    }
                }
                else if (index.Source == AssetSources.LOCAL_PATH)
                {
                    // In the editor this branch leaves asset null without loading anything, so the
                    // method returns null either way.
                    if (Application.isEditor == false)
                    {
                        Debug.LogError(string.Format("Asset with the key {0} could not be loaded because assets folder paths only work in editor mode", key));
                    }
                }
            }
            else
            {
                Debug.LogError(string.Format("Asset with the key {0} was not found in the masterfile", key));
            }

            //Caching result
            if (asset != null) {
                _loadedAssets.Add(key, asset);
            }
        }

        return asset;
    }
}
