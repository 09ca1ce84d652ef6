/*
 * A lazily created, single shared AssetLibrary holds the parsed master asset list. Initialize
 * either loads the master file through AssetHelpers.LoadMasterFile or takes one directly. It keeps
 * the file's JSON, rebuilds AllIndices through AssetHelpers.ReadIndicesFromJSON, and gathers the
 * distinct bundle names used by local and remote bundle entries. GetIndexByKey then looks entries
 * up by key. The constants give the on-disk and Resources locations of the master and environment
 * files that AssetHelpers uses.
 */
using UnityEngine;
using System.Collections.Generic;

using GameSparks.Core;
using Prilalio.Json;

public class AssetLibrary
{
    private static AssetLibrary _instance = null;

    /* ------------------------------------------------------------------------------------------ */
	/* Filesystem                                                                                 */
	/* ------------------------------------------------------------------------------------------ */
    // "index" file data structures
    public const string AssetBundlesRootPath = "AssetBundles/";
    public const string ResourcesRootPath = "Assets/Resources/";
    public const string AssetsRootPath = "Assets/";
    /// <summary>
    /// On-disk path of the file that Resources.Load finds as MasterFileResourceLocation, since
    /// Resources paths drop the Resources folder and the extension.
    /// </summary>
    public const string MasterFileLocation = "Assets/Resources/MASTER.assets.json";
	public const string MasterFileResourceLocation = "MASTER.assets";
    /// <summary>
    /// Example: filling {0} with "DEV" gives "Assets/AssetLoading/DEV.assets.json";
    /// InfoFileHomePathTemplate is filled the same way by AssetHelpers.GetInfoPathForEnvironment.
    /// </summary>
    public const string AssetFileHomePathTemplate = "Assets/AssetLoading/{0}.assets.json";

    public const string InfoFileHomePathTemplate = "Assets/ServerEnvironments/{0}.environment.json";
    public const string InfoFileBuiltLocation = "Assets/Resources/MASTER.environment.json";
	public const string InfoFileBuiltResourceLocation = "MASTER.environment";

    /* ------------------------------------------------------------------------------------------ */
	/* Environments                                                                               */
	/* ------------------------------------------------------------------------------------------ */
    // filesaving
    public const string AssetEnvironmentPlayerPrefsKey = "LastEditedAssetEnvironment";
    public const AssetEnvironment DefaultEnvironment = AssetEnvironment.EDITOR;
    public const string DefaultEnvironmentString = "EDITOR";
    public const AssetSources DefaultSource = AssetSources.LOCAL_PATH;
    public const string DefaultSourceString = "LOCAL_PATH";

    public JSONObject MasterfileJSON;
    public System.Collections.Generic.Dictionary<string, AssetIndex> AllIndices = new System.Collections.Generic.Dictionary<string, AssetIndex>();
    public List<string> UniqueRemoteBundleNames = new List<string>();
    public List<string> UniqueLocalBundleNames = new List<string>();
	
	public static AssetLibrary Instance
	{
		get
		{
			// Created on first access, so AllIndices and the bundle name lists stay empty until
			// Initialize runs.
			if(_instance == null) { _instance = new AssetLibrary(); }
			return _instance;
		}
	}

    /// <summary>
    /// Returns null for an unknown key; a null key throws from the dictionary lookup.
    /// </summary>
    public AssetIndex GetIndexByKey(string key)
    {
        if (AllIndices.ContainsKey(key))
        {
            return AllIndices[key];
        }
        else
        {
            return null;
        }
    }
    
	/// <summary>
	/// The text is parsed twice: once into MasterfileJSON, which is kept, and once into a separate
	/// object used only for the index parse.
	/// </summary>
	public void Initialize(TextAsset masterfile)
	{
		// init masterfile json
		MasterfileJSON = new JSONObject(masterfile.text);
		
		// clear the indices
        AllIndices.Clear();
		
        // parse the indices
        AssetHelpers.ReadIndicesFromJSON(new JSONObject(masterfile.text), AllIndices);

        // figure out what unique bundle locations we have
        foreach(KeyValuePair<string, AssetIndex> kvp in AllIndices)
        {
            // Bundle-sourced entries use DestinationPath as their bundle name, and each distinct
            // name is listed once. The two lists are not cleared, so a repeated Initialize keeps
            // names from earlier files.
            if(kvp.Value.Source == AssetSources.REMOTE_ASSET_BUNDLE)
            {
                if(!UniqueRemoteBundleNames.Contains(kvp.Value.DestinationPath))
                {
                    UniqueRemoteBundleNames.Add(kvp.Value.DestinationPath);
                }
            }
            
            if(kvp.Value.Source == AssetSources.LOCAL_ASSET_BUNDLE)
            {
                if(!UniqueLocalBundleNames.Contains(kvp.Value.DestinationPath))
                {
                    UniqueLocalBundleNames.Add(kvp.Value.DestinationPath);
                }
            }
        }
    }

    public void Initialize()
    {
        TextAsset fileInfo = AssetHelpers.LoadMasterFile();
        if(fileInfo != null)
        {
            Initialize(fileInfo);
        }
        else
        {
            // When loading fails, the existing indices and bundle lists are left as they were.
            Debug.LogError("Unable to load asset masterfile");
        }
    }
}
