/*
 * Routes server content to per-type holders and caches it. LoadAll takes a JSON array of blocks,
 * each carrying a dataType, a version and a data list. It finds the holder registered under that
 * dataType, passes it every record, then saves all holders. LoadAllFromCache reloads each holder
 * and sends any cached block back through the same routing. Holders are indexed twice, by record
 * type for typed lookups and by identifier string for parsing. ContentDataHolder<T> keys records
 * by each record's key field, creating an object the first time a key appears and letting the
 * subclass's ParseData fill it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Json;
using Prilalio.Cache;


/// <summary>
/// Contains all content data classes.
///
/// Description:
/// This object contains all content data classes.
/// The data is based on "entityDataTypes" from serverbackend servces.
/// </summary>
public class ContentData
{
    private Dictionary<Type, ContentDataHolder> _contentDataHolderByType = new Dictionary<Type, ContentDataHolder>();
    private Dictionary<string, ContentDataHolder> _contentDataHolderByTypeIdentifier = new Dictionary<string, ContentDataHolder>();


    /// <summary>
    /// Each holder needs a distinct record type and a distinct identifier, because AddDataHolder
    /// uses Dictionary.Add for both maps and a duplicate would make this constructor throw.
    /// </summary>
    public ContentData()
    {
        AddDataHolder(new EntityDataholder());
        AddDataHolder(new EntityRoleDataholder());
        AddDataHolder(new ElementDataholder());
        AddDataHolder(new SkillDataholder());
        AddDataHolder(new LevelScalingDataholder());
        AddDataHolder(new LevelDataholder());
        AddDataHolder(new ConstantBaseStatsDataholder());
        AddDataHolder(new XpTableDataHolder());
        AddDataHolder(new WorldDataholder());
        AddDataHolder(new CampaignDataholder());
        AddDataHolder(new ResourceDataholder());
        AddDataHolder(new ScrollDataholder());
        AddDataHolder(new EntityConversionDataholder());
        AddDataHolder(new EvolutionDataholder());
		AddDataHolder(new PowerupDataholder());
        AddDataHolder(new MenuButtonDataholder());
        AddDataHolder(new LeftMenuLayoutDataholder());
        AddDataHolder(new HomeScreenFeatureDataholder());
        AddDataHolder(new HomeScreenFeaturePanelLayoutDataholder());
        AddDataHolder(new StatDataHolder());
        AddDataHolder(new DropTableDataholder());
        AddDataHolder(new AiBalancingDataholder());
        AddDataHolder(new TutorialDataholder());
    }


    /// <summary>
    /// The generic parameter captures the record type as the type key, which the typed lookups
    /// later cast back to ContentDataHolder&lt;T&gt;.
    /// </summary>
    private void AddDataHolder<T>(ContentDataHolder<T> contentDataHolder) where T : class, new()
    {
        _contentDataHolderByType.Add(typeof(T), contentDataHolder);
        _contentDataHolderByTypeIdentifier.Add(contentDataHolder.DataTypeIdentifier, contentDataHolder);
    }


    /// <summary>
    /// Each cached block goes through Parse, which picks the holder again by the block's own
    /// dataType field rather than by the holder being iterated.
    /// </summary>
    public void LoadAllFromCache()
    {
        foreach(KeyValuePair<string, ContentDataHolder> pair in _contentDataHolderByTypeIdentifier)
        {
            JsonCacheHelper.LoadFromCache(pair.Value);

            if (pair.Value.JsonData.JsonData != null)
            {
                Parse(pair.Value.JsonData.JsonData);
            }
        }
    }


    /// <summary>
    /// Builds an object mapping identifier to version, such as aiBalancing set to 3, and skips
    /// holders with no JSON or a version of -1.
    /// </summary>
    public JSONObject GetCurrentVersions()
    {
        JSONObject dataTypeDict = new JSONObject();

        foreach(KeyValuePair<string, ContentDataHolder> pair in _contentDataHolderByTypeIdentifier)
        {
            ContentDataHolder dataHolder = pair.Value;

            CachedJsonData jsonData = dataHolder.GetJsonData();
            if (jsonData != null && jsonData.JsonData != null && jsonData.Version != -1)
            {
                dataTypeDict.AddField(pair.Key, jsonData.Version);
            }
        }

        return dataTypeDict;
    }

    /// <summary>
    /// Only checks that a holder is registered for T, so it returns true even before any record has
    /// been loaded.
    /// </summary>
    public bool HasData<T>() where T : class, new()
    {
        ContentDataHolder contentDataholder = null;
        if (_contentDataHolderByType.TryGetValue(typeof(T), out contentDataholder) == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns whichever record the holder's dictionary enumerates first, or null if T is
    /// unregistered or has no records.
    /// </summary>
    public T GetOneRecord<T>() where T : class, new()
    {
        ContentDataHolder contentDataholder = null;
        if (_contentDataHolderByType.TryGetValue(typeof(T), out contentDataholder) == false)
        {
            return null;
        }

        ContentDataHolder<T> tContentDataholder = (ContentDataHolder<T>)contentDataholder;
        return tContentDataholder.GetFirstrecord();
    }

    /// <summary>
    /// Finds and returns the content data of provided key and type.
    /// </summary>
    /// <typeparam name="T">The content data type.</typeparam>
    /// <param name="id">The content data key.</param>
    /// <returns>The content data. Null, if not found.</returns>
    public T GetData<T>(string id) where T : class, new()
    {
        ContentDataHolder contentDataholder = null;
        if (_contentDataHolderByType.TryGetValue(typeof(T), out contentDataholder) == false)
        {
            return null;
        }

        ContentDataHolder<T> tContentDataholder = (ContentDataHolder<T>)contentDataholder;
        // Returns null both for an unregistered type and for a key with no record.
        return tContentDataholder.GetData(id);
    }

    /// <summary>
    /// Returns all data that contained within the content data of provided type.
    /// </summary>
    /// <typeparam name="T">The content data type.</typeparam>
    /// <returns>The content data dictionary. Null, if no data contained.</returns>
    public Dictionary<string, T> GetAllData<T>() where T : class, new()
    {
        ContentDataHolder contentDataholder = null;
        if (_contentDataHolderByType.TryGetValue(typeof(T), out contentDataholder) == false)
        {
            return null;
        }

        ContentDataHolder<T> tContentDataholder = (ContentDataHolder<T>)contentDataholder;
        // The holder's own dictionary is returned, not a copy.
        return tContentDataholder.GetAllData();
    }


    /// <summary>
    /// Loads all content data from JSON.
    /// </summary>
    /// <param name="jsonData">The json data.</param>
    public void LoadAll(JSONObject jsonData)
    {
        // The payload must be a JSON array of blocks; anything else is logged and ignored, with no
        // cache writes.
        if (jsonData == null || jsonData.IsArray == false)
        {
            Debug.LogWarning("ContentData::LoadAll() - Trying to load an invalid JSON object!");
            return;
        }

        foreach (JSONObject entry in jsonData.list)
        {
            Parse(entry);
        }

        // Every registered holder is saved, including holders with no block in this payload, which
        // save whatever they already held.
        foreach (KeyValuePair<string, ContentDataHolder> pair in _contentDataHolderByTypeIdentifier)
        {
            JsonCacheHelper.SaveToCache(pair.Value);
        }
    }

    private void Parse(JSONObject jsonData)
    {
        // Parse data
        int version     = (int)jsonData.GetField("version").n;
        // Each block needs version, dataType and data fields; the dataType string selects the
        // holder.
        string dataType = jsonData.GetField("dataType").str;

        ContentDataHolder contentDataholder =  null;
        if (_contentDataHolderByTypeIdentifier.TryGetValue(dataType, out contentDataholder) == false)
        {
            Debug.LogWarning(string.Format("Failed to find content data parser for data type: {0}", dataType));
            return;
        }

        // Parse version info
        contentDataholder.JsonData.Version    = version;
        contentDataholder.JsonData.JsonData   = jsonData;

        // Parse data
        foreach (JSONObject data in jsonData.GetField("data").list)
        {
            // Records merge into what the holder already has: existing keys are refilled, and keys
            // missing from this block stay in the holder.
            contentDataholder.Parse(data);
        }
    }
}


/// <summary>
/// The non-generic base lets both maps in ContentData store holders of any record type side by
/// side.
/// </summary>
public abstract class ContentDataHolder : CachedJsonDataHolder
{
    /// <summary>
    /// Attempt to parse JSON data for content data.
    /// </summary>
    /// <param name="jsonObject">The JSON object to be parsed.</param>
    public abstract void Parse(JSONObject jsonObject);

    public abstract CachedJsonData GetJsonData();

    public abstract string GetCacheDirectory();

    public abstract string GetCacheFilename();

    protected ContentDataHolder()
    {
    }

    public CachedJsonData JsonData
    {
        get { return _jsonData; }
    }

    protected CachedJsonData _jsonData = new CachedJsonData();
}


public abstract class ContentDataHolder<T> : ContentDataHolder where T : class, new()
{
    private Dictionary<string, T> _data = new Dictionary<string, T>();
    private string _dataTypeIdentifier  = "";

    public string DataTypeIdentifier
    {
        get { return _dataTypeIdentifier; }
    }


    /// <summary>
    /// Holder must set a identifier for itself on construction so we can resolve data types.
    /// </summary>
    public ContentDataHolder()
    {
        // This calls the override from the base constructor, before the derived constructor body
        // runs. An override must therefore only assign its identifier and must not rely on derived
        // fields.
        SetDataTypeIdentifier(out _dataTypeIdentifier);
    }


    /// <summary>
    /// Returns on the first enumerated entry, or null when there are no records.
    /// </summary>
    public T GetFirstrecord()
    {
        foreach (KeyValuePair<string, T> pair in _data)
        {
            return pair.Value;
        }

        return null;
    }

    public T GetData(string id)
    {
        T data = null;
        // A missing id leaves data null; a null id makes TryGetValue throw ArgumentNullException.
        _data.TryGetValue(id, out data);
        return data;
    }

    public Dictionary<string, T> GetAllData()
    {
        return _data;
    }


    /// <summary>
    /// Attempt to parse JSON data for content data.
    /// </summary>
    /// <param name="jsonObject">The JSON object to be parsed.</param>
    public override void Parse(JSONObject jsonObject)
    {
        if (jsonObject == null)
        {
            return;
        }

        // Records are indexed by their key field, so a second record with the same key updates the
        // first instead of adding another.
        string key = jsonObject.GetField("key").str;

        T data = null;

        if (_data.TryGetValue(key, out data) == false)
        {
            data = new T();
            _data.Add(key, data);
        }

        // Let the content data holder to parse the data
        ParseData(data, jsonObject);
    }

    public override CachedJsonData GetJsonData()
    {
        return _jsonData;
    }

    public override string GetCacheDirectory()
    {
        // All generic holders share this directory and are told apart by file name, for example
        // aiBalancing.json.
        return "content_cache";
    }

    public override string GetCacheFilename()
    {
        return string.Format("{0}.json", _dataTypeIdentifier);
    }


    protected abstract void SetDataTypeIdentifier(out string identifier);
    /// <summary>
    /// Fills the given record from one JSON record; the object may already hold values from an
    /// earlier parse.
    /// </summary>
    protected abstract void ParseData(T data, JSONObject jsonObject);
}
