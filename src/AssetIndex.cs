/*
 * One entry of the asset master list: a serialisable record that names an asset by Key and
 * describes its type, source and paths. FromJson reads eight fields in a fixed order and ToJson
 * writes the same eight, converting AssetType and Source through AssetHelpers, so ToJson output
 * has the shape FromJson expects.
 */
using UnityEngine;

using GameSparks.Api;
using Prilalio.Json;

[System.Serializable]
public class AssetIndex
{
	public string Key;
	public string FileName;
	public AssetTypes AssetType;
	public AssetSources Source;
	public string Description;
	public string Id;
	
	public string DestinationPath;
	public string OriginalPath; // this doesn't need to be written to serialized json datasets, but it can be helpful to have access to.
	
	public AssetIndex()
	{
		
	}
	
	public static AssetIndex FromJson(JSONObject json)
	{
		AssetIndex index = new AssetIndex();
		
		// err acts as a flag for "every field so far was present": it starts true, and the first
		// missing field sets it false, after which every later field is skipped too and keeps its
		// default.
		bool err = true;
		
		if(err && json.HasField("Key"))
		{
			index.Key = json.GetField("Key").str;
		}
		else
		{
			err = false;
		}
		
		if(err && json.HasField("FileName"))
		{
			index.FileName = json.GetField("FileName").str;
		}
		else
		{
			err = false;
		}
		
		if(err && json.HasField("AssetType"))
		{
			index.AssetType = AssetHelpers.AssetTypeFromString(json.GetField("AssetType").str);
		}
		else
		{
            err = false;
		}
		
		if(err && json.HasField("Source"))
		{
			index.Source = AssetHelpers.AssetSourceFromString(json.GetField("Source").str);
		}
		else
		{
            err = false;
		}
		
		if(err && json.HasField("Description"))
		{
			index.Description = json.GetField("Description").str;
		}
		else
		{
            err = false;
		}
		
		if(err && json.HasField("Id"))
		{
			index.Id = json.GetField("Id").str;
		}
		else
		{
            err = false;
		}
		
		if(err && json.HasField("DestinationPath"))
		{
			index.DestinationPath = json.GetField("DestinationPath").str;
		}
		else
		{
            err = false;
		}
		
		// The JSON key is "OriginPath" while the field is OriginalPath; ToJson writes the same
		// key.
		if(err && json.HasField("OriginPath"))
		{
			index.OriginalPath = json.GetField("OriginPath").str;
		}
		else
		{
            err = false;
		}
		
		if(!err)
		{
			Debug.LogError(string.Format("Could not parse asset master file entry {0}", json.ToString()));
		}
		// The index is returned even after a parse error, so callers get a partly filled object
		// rather than null.
		return index;
	}
	
	public JSONObject ToJson()
	{
		JSONObject json = new JSONObject();
		json.AddField("Key", this.Key);
		json.AddField("FileName", this.FileName);
		json.AddField("AssetType", AssetHelpers.AssetTypeToString(this.AssetType));
		json.AddField("Source", AssetHelpers.AssetSourceToString(this.Source));
		json.AddField("Description", this.Description);
		json.AddField("Id", this.Id);
		json.AddField("DestinationPath", this.DestinationPath);
		json.AddField("OriginPath", this.OriginalPath);
		return json;
	}
}
