/*
 * Static helpers for the asset system: paired converters between the asset enums and the strings
 * stored in JSON, plus bundle naming, path trimming and master-file parsing. Each converter maps
 * unknown input to a fallback value instead of failing. WriteIndicesToJSON and ReadIndicesFromJSON
 * move AssetIndex entries between a dictionary and the "indices" array of a JSON object. They rely
 * on AssetIndex.ToJson and FromJson, which in turn use the AssetType and AssetSource converters
 * here. Other methods read bundle server settings and the server environment file through
 * JSONParserHelper.TryParseField, load the master and environment files from Resources, and build
 * a version label from the loaded environment info.
 */
using UnityEngine;

using Prilalio.Json;
using GameSparks.Api.Requests;

public class AssetHelpers
{
    /// <summary>
    /// Unknown enum values fall back to "ALL_IN_ONE", which AssetBundleStrategyFromString also
    /// returns for unknown text, so a round trip always lands on a known strategy.
    /// </summary>
    public static string AssetBundleStrategyToString(AssetBundleStrategy type)
	{
		string s = string.Empty;
		
		switch(type)
		{
			case AssetBundleStrategy.ALL_IN_ONE:
				s = "ALL_IN_ONE";
				break;
			case AssetBundleStrategy.BY_ASSET_TYPE:
				s = "BY_ASSET_TYPE";
				break;
			case AssetBundleStrategy.BY_KEY_PREFIX:
				s = "BY_KEY_PREFIX";
				break;
			default:
				s = "ALL_IN_ONE";
				break;
		}
		return s;
	}
	
	/// <summary>
	/// Matching is exact and case-sensitive; any other text, including null, yields ALL_IN_ONE.
	/// </summary>
	public static AssetBundleStrategy AssetBundleStrategyFromString(string text)
	{
		switch(text)
		{
		case "ALL_IN_ONE":
			return AssetBundleStrategy.ALL_IN_ONE;
		case "BY_ASSET_TYPE":
			return AssetBundleStrategy.BY_ASSET_TYPE;
		case "BY_KEY_PREFIX":
			return AssetBundleStrategy.BY_KEY_PREFIX;
		}
		return AssetBundleStrategy.ALL_IN_ONE;
	}
	
	/// <summary>
	/// Chooses the bundle an asset goes into: one shared "all_assets" bundle, one bundle per asset
	/// type from DefaultBundleByType, or the key up to its first underscore. The type is only
	/// consulted for BY_ASSET_TYPE and the key only for BY_KEY_PREFIX.
	/// </summary>
	public static string GetAssetBundleName(AssetBundleStrategy strategy, AssetTypes type, string key)
	{
		if(strategy == AssetBundleStrategy.ALL_IN_ONE) { return "all_assets"; }
		else if(strategy == AssetBundleStrategy.BY_ASSET_TYPE) { return DefaultBundleByType(type); }
		else if(strategy == AssetBundleStrategy.BY_KEY_PREFIX)
		{
			// Example: key "ui_button_ok" gives bundle "ui"; a key with no underscore is returned
			// whole, and a null key throws here.
			string[] parts = key.Split('_');
			return parts[0];
		}
		return "all_assets";
	}
	
	/// <summary>
	/// Bundle names are lowercase, unlike the uppercase JSON values from AssetTypeToString; every
	/// unlisted type shares the "default" bundle.
	/// </summary>
	public static string DefaultBundleByType(AssetTypes type)
	{
		string s = string.Empty;
		
		switch(type)
		{
			case AssetTypes.AUDIO:
				s = "audio";
				break;
			case AssetTypes.PREFAB:
				s = "prefab";
				break;
			case AssetTypes.TEXTURE:
				s = "texture";
				break;
			case AssetTypes.SPRITE:
				s = "sprite";
				break;
			default:
				s = "default";
				break;
		}
		return s;
	}
	
	/// <summary>
	/// Unknown or null text maps to PREFAB, so an unrecognised AssetType in JSON loads as a prefab
	/// entry without any warning.
	/// </summary>
	public static AssetTypes AssetTypeFromString(string text)
	{
		switch(text)
		{
		case "AUDIO":
			return AssetTypes.AUDIO;
		case "PREFAB":
			return AssetTypes.PREFAB;
		case "TEXTURE":
			return AssetTypes.TEXTURE;
		case "SPRITE":
			return AssetTypes.SPRITE;
		}
		return AssetTypes.PREFAB;
	}
	
	/// <summary>
	/// Inverse of AssetTypeFromString; unknown values are written as "PREFAB", which reads back as
	/// PREFAB.
	/// </summary>
	public static string AssetTypeToString(AssetTypes type)
	{
		string s = string.Empty;
		
		switch(type)
		{
			case AssetTypes.AUDIO:
				s = "AUDIO";
				break;
			case AssetTypes.PREFAB:
				s = "PREFAB";
				break;
			case AssetTypes.TEXTURE:
				s = "TEXTURE";
				break;
			case AssetTypes.SPRITE:
				s = "SPRITE";
				break;
			default:
				s = "PREFAB";
				break;
		}
		return s;
	}
	
	/// <summary>
	/// The stored strings are the short forms "LOCAL" and "REMOTE", not the enum member names, and
	/// PreferredAssetSourceToString writes the same short forms.
	/// </summary>
	public static PreferredAssetSources PreferredAssetSourceFromString(string text)
	{
		switch(text)
		{
		case "DEFAULT":
			return PreferredAssetSources.DEFAULT;
		case "LOCAL":
			return PreferredAssetSources.LOCAL_BUNDLE;
		case "REMOTE":
			return PreferredAssetSources.REMOTE_BUNDLE;
		}
		return PreferredAssetSources.DEFAULT;
	}
	
	public static string PreferredAssetSourceToString(PreferredAssetSources source)
	{
		string s = string.Empty;
		
		switch(source)
		{
			case PreferredAssetSources.DEFAULT:
				s = "DEFAULT";
				break;
			case PreferredAssetSources.LOCAL_BUNDLE:
				s = "LOCAL";
				break;
			case PreferredAssetSources.REMOTE_BUNDLE:
				s = "REMOTE";
				break;
			default:
				s = "DEFAULT";
				break;
		}
		return s;
	}
	
	/// <summary>
	/// Unlike the other parsers, unknown text maps to a dedicated NONE value rather than a real
	/// source, and AssetSourceToString writes "NONE" for it, so an unrecognised source stays NONE
	/// across a round trip.
	/// </summary>
	public static AssetSources AssetSourceFromString(string text)
	{
		switch(text)
		{
		case "LOCAL_PATH":
			return AssetSources.LOCAL_PATH;
		case "RESOURCE_FOLDER":
			return AssetSources.RESOURCE_FOLDER;
		case "LOCAL_ASSET_BUNDLE":
			return AssetSources.LOCAL_ASSET_BUNDLE;
		case "REMOTE_ASSET_BUNDLE":
			return AssetSources.REMOTE_ASSET_BUNDLE;
		}
		return AssetSources.NONE;
	}
	
	public static string AssetSourceToString(AssetSources source)
	{
		string s = string.Empty;
		
		switch(source)
		{
			case AssetSources.LOCAL_PATH:
				s = "LOCAL_PATH";
				break;
			case AssetSources.RESOURCE_FOLDER:
				s = "RESOURCE_FOLDER";
				break;
			case AssetSources.LOCAL_ASSET_BUNDLE:
				s = "LOCAL_ASSET_BUNDLE";
				break;
			case AssetSources.REMOTE_ASSET_BUNDLE:
				s = "REMOTE_ASSET_BUNDLE";
				break;
			default:
				s = "NONE";
				break;
		}
		return s;
	}
	
	/// <summary>
	/// Serialises each AssetIndex into the "indices" array of json, creating the array if it is
	/// absent. Dictionary keys are not written; each entry carries its own Key through ToJson.
	/// Without clear, entries are appended after any already present, so writing the same
	/// dictionary twice duplicates them.
	/// </summary>
	public static void WriteIndicesToJSON(JSONObject json, System.Collections.Generic.Dictionary<string, AssetIndex> indices, bool clear)
	{
		JSONObject indexList = null;
		if(!json.HasField("indices"))
		{
			// create the field
			json.AddField("indices", new JSONObject(JSONObject.Type.ARRAY));
			indexList = json.GetField("indices");
		}
		else
		{
			// make sure the field is an array
			indexList = json.GetField("indices");
			// An existing field that is not an array is left untouched and nothing is written,
			// rather than being replaced.
			if(indexList.IsNull || indexList.IsArray == false)
			{
				Debug.LogError(string.Format("Destination JSON has invalid indices field {0}", json.ToString()));
				return;
			}
		}
		
		// clear the array if we need to start fresh
		if(clear) { indexList.Clear(); }
		
		// write the indices to the list
		foreach(System.Collections.Generic.KeyValuePair<string, AssetIndex> kvp in indices)
		{
			// write the individual index
			indexList.Add(kvp.Value.ToJson());
		}
	}
	
	/// <summary>
	/// Merges entries from the "indices" array into the caller's dictionary without clearing it, so
	/// existing keys that are absent from the JSON remain. When two entries share a Key, the later
	/// one in the array wins.
	/// </summary>
	public static void ReadIndicesFromJSON(JSONObject json, System.Collections.Generic.Dictionary<string, AssetIndex> indices)
	{
		if(json.HasField("indices"))
		{
			JSONObject indicesList = json.GetField("indices");
			// A present but empty array logs the same warning as a missing field.
			if(!indicesList.IsNull && indicesList.IsArray && indicesList.list.Count > 0)
			{
				// iterate over the json and parse out the indices
				foreach(JSONObject i in indicesList.list)
				{
					AssetIndex index = AssetIndex.FromJson(i);
					// FromJson returns a partly filled index when later fields are missing, so
					// such entries are still stored; only a missing Key keeps an entry out.
					if(index != null && index.Key != null)
					{
						if(indices.ContainsKey(index.Key))
						{
							indices[index.Key] = index;
						}
						else
						{
							indices.Add(index.Key, index);
						}
					}
				}
			}
			else
			{
				Debug.LogWarning(string.Format("Found no indices in asset master json {0}", json.ToString()));
			}
		}
		else
		{
			Debug.LogWarning(string.Format("Found no indices in asset master json {0}", json.ToString()));
		}
	}

    /// <summary>
    /// Unknown or null strings fall back to EDITOR, which is also AssetLibrary.DefaultEnvironment.
    /// </summary>
    public static AssetEnvironment AssetEnvironmentFromString(string str)
    {
        if (str == "EDITOR")
        {
			return AssetEnvironment.EDITOR;
		}
		else if(str == "DEV")
		{
			return AssetEnvironment.DEV;
		}
		else if(str == "TEST")
		{
			return AssetEnvironment.TEST;
		}
		else if(str == "LIVE")
		{
			return AssetEnvironment.LIVE;
		}
		else
		{
			return AssetEnvironment.EDITOR;
		}
    }
    
    /// <summary>
    /// Inverse of AssetEnvironmentFromString; its output is also the key used in the environment
    /// file path by GetInfoPathForEnvironment.
    /// </summary>
    public static string AssetEnvironmentToString(AssetEnvironment environment)
    {
        if (environment == AssetEnvironment.EDITOR)
        {
			return "EDITOR";
		}
		else if(environment == AssetEnvironment.DEV)
		{
			return "DEV";
		}
		else if(environment == AssetEnvironment.TEST)
		{
			return "TEST";
		}
		else if(environment == AssetEnvironment.LIVE)
		{
			return "LIVE";
		}
		else
		{
			return "EDITOR";
		}
    }

    /* ------------------------------------------------------------------------------------------ */
	/* Keys and file/path names                                                                   */
	/* ------------------------------------------------------------------------------------------ */
    public static string GetAssetNameFromPath(string path)
    {
        // Example: "Assets/Audio/hit.wav" gives "hit.wav". A path with no slash, or one ending in
        // a slash, fails this check and is returned unchanged with a warning.
        int lastSlash = path.LastIndexOf('/');
        if(lastSlash >= 0 && lastSlash < path.Length-1)
		{
			return path.Substring(lastSlash+1, path.Length - (lastSlash+1));
		}
		else
		{
			Debug.LogWarning(string.Format("Could not find expected path separators in path {0}", path));
			return path;
		}
    }

    public static string StripFileExtension(string name)
    {
        // Cuts at the last period: "hit.wav" gives "hit" and "a.tar.gz" gives "a.tar"; a name with
        // no period is returned unchanged with a warning.
        int lastPeriod = name.LastIndexOf('.');
        if(lastPeriod >= 0)
		{
			return name.Substring(0, lastPeriod);
		}
		else
		{
			Debug.LogWarning(string.Format("Could not find file extension in name or path {0}", name));
			return name;
		}    
    }

    /* ------------------------------------------------------------------------------------------ */
	/* Location/source-related                                                                    */
	/* ------------------------------------------------------------------------------------------ */
    public static string GetS3BucketNameFromMasterfile(JSONObject masterJSON)
    {
        // Returns null, not an empty string, when the field is missing, so callers must check for
        // null.
        if(masterJSON.HasField("RemoteS3BucketName"))
		{
			return masterJSON.GetField("RemoteS3BucketName").str;
		}
		else
		{
            Debug.LogWarning("Could not parse masterfile for s3 bucket name.");
			return null;
		}
    }

    /// <summary>
    /// Same contract as the bucket lookup above: null plus a warning when "RemoteBundlePath" is
    /// absent.
    /// </summary>
    public static string GetRemoteBundlePathFromMasterfile(JSONObject masterJSON)
    {
        if(masterJSON.HasField("RemoteBundlePath"))
		{
			return masterJSON.GetField("RemoteBundlePath").str;
		}
		else
		{
            Debug.LogWarning("Could not parse masterfile for remote bundle path.");
			return null;
		}
    }

    /// <summary>
    /// The ref arguments receive the parsed values. The return value is the inverse of the error
    /// flag shared by the server and path parses.
    /// </summary>
    public static bool GetBundleServerConfigFromMasterfile(JSONObject masterJSON, ref string bundleServer, ref string bundlePath, ref string bundleQuery)
    {
        bool err = false;
        string errMsg = string.Empty;
        // if the server and path don't exist, we want to error
        Prilalio.Json.JSONParserHelper.TryParseField(masterJSON, "RemoteBundleServer", ref bundleServer, ref err, ref errMsg);
		Prilalio.Json.JSONParserHelper.TryParseField(masterJSON, "RemoteBundlePath", ref bundlePath, ref err, ref errMsg);

		// if the query doesnt exist, it's okay we'll just not pass a query value
		bool queryErr = false;
		string queryErrMsg = string.Empty;
		Prilalio.Json.JSONParserHelper.TryParseField(masterJSON, "RemoteBundleVersionQuery", ref bundleQuery, ref queryErr, ref queryErrMsg);

		if(err)
		{
			// The logged text is whatever TryParseField gathered in errMsg across the server and
			// path parses.
			Debug.LogWarning(string.Format("Could not parse masterfile for asset bundle server details: {0}", errMsg));
		}
		return !err;
    }
	
	/// <summary>
	/// DestinationPath is used as a path relative to a Resources folder, without extension, as
	/// Resources.Load expects; Unity returns null when no object of type T is found there.
	/// </summary>
	public static T GetAssetFromResourceFolder<T>(AssetIndex index) where T : UnityEngine.Object
	{
		// resource folder loading logic is straightforward
		T obj = Resources.Load<T>(index.DestinationPath);
		return obj;
	}
	
	/// <summary>
	/// Loads the master asset list from Resources under the same name as
	/// AssetLibrary.MasterFileResourceLocation. Every branch returns the loaded asset, so the
	/// result is null whenever the file is absent, in the editor or not; AssetLibrary.Initialize
	/// checks for that.
	/// </summary>
	public static TextAsset LoadMasterFile()
	{
		// load the master file and parse all the existing indices
		TextAsset fileInfo = Resources.Load<TextAsset>("MASTER.assets");
		if(fileInfo == null)
		{
			if(Application.isEditor)
			{
				return fileInfo;
			}
		}
		else
		{
			// the article exists... load this and parse it
			return fileInfo;
		}
		return fileInfo;
	}
	
	/// <summary>
	/// Example: key "DEV" gives "Assets/ServerEnvironments/DEV.environment.json"; the overload
	/// below derives the key from an AssetEnvironment.
	/// </summary>
	public static string GetInfoPathForEnvironment(string key)
	{
		return string.Format(AssetLibrary.InfoFileHomePathTemplate, key);
	}
	
	public static string GetInfoPathForEnvironment(AssetEnvironment environment)
	{
		return string.Format(AssetLibrary.InfoFileHomePathTemplate, AssetEnvironmentToString(environment));
	}
	
	/// <summary>
	/// Reads the environment file copied into Resources as MASTER.environment, the resource form of
	/// AssetLibrary.InfoFileBuiltLocation. The file must exist, since LoadServerEnvironmentInfo
	/// reads its text directly.
	/// </summary>
	public static ServerEnvironmentInfo LoadServerEnvironmentInfoBuild()
	{
		string infoFilePath = AssetLibrary.InfoFileBuiltResourceLocation;
		LogDuringBuild(string.Format("Loading Server Environment info from path {0}", infoFilePath));
		TextAsset text = Resources.Load<TextAsset>(infoFilePath);
		return LoadServerEnvironmentInfo(text);
	}

    /* ------------------------------------------------------------------------------------------ */
	/* Environment info                                                                           */
	/* ------------------------------------------------------------------------------------------ */
	public static ServerEnvironmentInfo LoadServerEnvironmentInfo(TextAsset sourceFile)
	{
		ServerEnvironmentInfo info = new ServerEnvironmentInfo();
		
		// parse the source file
		JSONObject infoJSON = new JSONObject(sourceFile.text);
		bool err = true;
		string errMsg = string.Empty;
		string isLiveRes = string.Empty;
		
		// Parse the GS API key and secret
		Prilalio.Json.JSONParserHelper.TryParseField(infoJSON, "EnvironmentKey", ref info.EnvironmentKey, ref err, ref errMsg);
		Prilalio.Json.JSONParserHelper.TryParseField(infoJSON, "GamesparksApiKey", ref info.GamesparksApiKey, ref err, ref errMsg);
		Prilalio.Json.JSONParserHelper.TryParseField(infoJSON, "GamesparksApiSecret", ref info.GamesparksApiSecret, ref err, ref errMsg);
		Prilalio.Json.JSONParserHelper.TryParseField(infoJSON, "MajorVersion", ref info.MajorVersion, ref err, ref errMsg);
		Prilalio.Json.JSONParserHelper.TryParseField(infoJSON, "MinorVersion", ref info.MinorVersion, ref err, ref errMsg);
		Prilalio.Json.JSONParserHelper.TryParseField(infoJSON, "Live", ref isLiveRes, ref err, ref errMsg);
		// Live is read as a string, and only the exact value "1" marks the environment live;
		// "true" or "0" both give false.
		info.IsLive = isLiveRes == "1";
		
		LogDuringBuild(string.Format("Loaded server environment info for {0}", info.EnvironmentKey));
		LogDuringBuild(string.Format("GamesparksApiKey {0}", info.GamesparksApiKey));
		// The secret's value is never printed, only whether it is set.
		LogDuringBuild(string.Format("GamesparksApiSecret {0}", string.IsNullOrEmpty(info.GamesparksApiSecret) ? "<not set>" : "<set>"));
		LogDuringBuild(string.Format("MajorVersion {0}", info.MajorVersion));
		LogDuringBuild(string.Format("MinorVersion {0}", info.MinorVersion));
		LogDuringBuild(string.Format("Live {0}", info.IsLive));
		return info;
	}
	
	/// <summary>
	/// Example: MajorVersion 2 and Application.version "1.4" give "v2.1.4"; in a GameSparks preview
	/// build the environment key and API key are put in front, as in "&lt;environment key&gt;
	/// &lt;api key&gt; v2.1.4".
	/// </summary>
	public static string GetVersionLabelString()
	{
		// Version label string
		// form like: env major.minor
		string ver = Application.version;
		string body = ServerEnvironmentInfo.Instance.MajorVersion + "." + ver;
		if(GameSparksSettings.PreviewBuild)
        {
			body = GameSparksSettings.EnvironmentKey + " " + GameSparksSettings.Instance.apiKey + " v" + body;
		}
        else
        {
            body = "v" + body;
        }
		return body;
	}
	
	/* ------------------------------------------------------------------------------------------ */
	/* Logging                                                                                    */
	/* ------------------------------------------------------------------------------------------ */
	public static void LogDuringBuild(string message)
	{
		// Goes through System.Console rather than Debug.Log, so these lines bypass Unity's own log
		// calls.
		System.Console.WriteLine(message);
	}
}

/// <summary>
/// Carries no message or inner exception, since only the parameterless constructor is defined.
/// </summary>
public class AssetBuildException : System.Exception
{
    public AssetBuildException()
    {
    }
}
