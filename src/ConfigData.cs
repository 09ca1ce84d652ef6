/*
 * Holds server config data and its cached copy. Load parses a JSON object, stores it with its
 * version and saves it through JsonCacheHelper. LoadFromCache calls the helper and then parses
 * _jsonData if it holds an object. Parse reads two layout strings from the menuConfig child and
 * rebuilds four fixed tile zones. The zone getters index those zones by name, so they need a
 * completed Parse first or the indexer throws KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Json;
using Prilalio.Cache;


/// <summary>
/// Wraps data that come with the config from the server.
///
/// Description:
/// This data class handles caching of the config data from the server.
/// </summary>
public class ConfigData : CachedJsonDataHolder
{
    private CachedJsonData                                  _jsonData           = new CachedJsonData();
    private Dictionary<string, List<string>>                _listsOfStrings     = new Dictionary<string, List<string>>();
    private Dictionary<string, int>                         _listOfInts         = new Dictionary<string, int>();
    private Dictionary<string, List<Pos2d>>                 _tileZones          = new Dictionary<string, List<Pos2d>>();

    private string _leftMenuLayout;
    private string _homescreenFeatureLayout;


    public ConfigData()
    {
    }


    public string LeftMenuLayout
    {
        get { return _leftMenuLayout; }
    }

    public string HomescreenFeatureLayout
    {
        get { return _homescreenFeatureLayout; }
    }


    public void Load(JSONObject jsonData)
    {
        if (jsonData == null)
        {
            Debug.LogWarning("ConfigData::Load() - Trying to load null object!");
            return;
        }

        Parse(jsonData);

        _jsonData.JsonData = jsonData;

        // Version info
        if (_jsonData.JsonData.HasField("version"))
        {
            // The JSON number is truncated to int, so 3.9 becomes 3; without a version field the
            // previous Version is kept.
            _jsonData.Version = (int)_jsonData.JsonData.GetField("version").n;
        }

        // Save to cache
        JsonCacheHelper.SaveToCache(this);
    }

    public void LoadFromCache()
    {
        JsonCacheHelper.LoadFromCache(this);
        // When no JSON object is held after the cache load, Parse is skipped and the earlier
        // layouts and zones remain.
        if (_jsonData.JsonData != null)
        {
            Parse(_jsonData.JsonData);
        }
    }


    private void Parse(JSONObject jsonData)
    {
        if (jsonData == null)
        {
            Debug.LogWarning("ConfigData::Parse() - Trying to parse null object!");
            return;
        }

        // Clear old data
        _listOfInts.Clear();
        _listsOfStrings.Clear();
        // Clearing is required because the zones below are added with Dictionary.Add, which would
        // throw on an existing key when Parse runs a second time.
        _tileZones.Clear();

        // Set up common variables for the parsing utility functions
        bool foundParseError = false;
        string parseErrors = string.Empty;


        /////////////////////////////
        // Menu Config
        /////////////////////////////

        JSONObject menuConfigJson = new JSONObject();
        // The helper reports failures through the flag and message rather than a return value. The
        // layout reads below use whatever menuConfigJson holds afterwards.
        JSONParserHelper.TryGetChildObject(jsonData, "menuConfig", ref menuConfigJson, ref foundParseError, ref parseErrors);

		// Left menu Layout
		JSONParserHelper.TryParseField(menuConfigJson, "leftMenuLayout", ref _leftMenuLayout, ref foundParseError, ref parseErrors);

        JSONParserHelper.TryParseField(menuConfigJson, "homeFeatureLayout", ref _homescreenFeatureLayout, ref foundParseError, ref parseErrors);

        /////////////////////////////
        // End of File
        ////////////////////////////

        // Print exceptions
        if (foundParseError)
        {
            // Config problems are logged only as warnings, whereas the AI balancing holder logs
            // its parse problems as errors.
            Debug.LogWarning(string.Format("ConfigData: {0}", parseErrors));
        }

        // Hardcoded tile zones
        // Artillery
        List<Pos2d> artillery = new List<Pos2d>();
        // Zones are cell coordinates on the 9 by 6 level and mirror left to right: each x pairs
        // with 8 - x, so columns 1 and 7 here form one pair.
        artillery.Add(new Pos2d(1, 2));
        artillery.Add(new Pos2d(1, 3));
        artillery.Add(new Pos2d(7, 2));
        artillery.Add(new Pos2d(7, 3));
        _tileZones.Add("artillery", artillery);

        // Flank
        List<Pos2d> flank = new List<Pos2d>();
        // Flank covers rows 1 and 4 on both sides of column 4, a column that no zone uses.
        flank.Add(new Pos2d(1, 1));
        flank.Add(new Pos2d(2, 1));
        flank.Add(new Pos2d(3, 1));
        flank.Add(new Pos2d(1, 4));
        flank.Add(new Pos2d(2, 4));
        flank.Add(new Pos2d(3, 4));
        flank.Add(new Pos2d(5, 1));
        flank.Add(new Pos2d(6, 1));
        flank.Add(new Pos2d(7, 1));
        flank.Add(new Pos2d(5, 4));
        flank.Add(new Pos2d(6, 4));
        flank.Add(new Pos2d(7, 4));
        _tileZones.Add("flank", flank);

        // Front
        List<Pos2d> front = new List<Pos2d>();
        front.Add(new Pos2d(3, 2));
        front.Add(new Pos2d(3, 3));
        front.Add(new Pos2d(5, 2));
        front.Add(new Pos2d(5, 3));
        _tileZones.Add("front", front);

        // Support
        List<Pos2d> support = new List<Pos2d>();
        support.Add(new Pos2d(2, 2));
        support.Add(new Pos2d(2, 3));
        support.Add(new Pos2d(6, 2));
        support.Add(new Pos2d(6, 3));
        _tileZones.Add("support", support);
    }


    /// <summary>
    /// Returns the version of the config data.
    /// </summary>
    /// <returns>The config version.</returns>
    public int GetVersion()
    {
        return _jsonData.Version;
    }


    /// <summary>
    /// Returns the size of the level in cell on x axis.
    /// </summary>
    public int GetLevelSizeX()
    {
        // Fixed values, not read from the JSON; the zone coordinates below stay inside columns 0
        // to 8 and rows 0 to 5.
        return 9;
    }

    /// <summary>
    /// Returns the size of the level in cell on z axis.
    /// </summary>
    public int GetLevelSizeZ()
    {
        return 6;
    }

    /// <summary>
    /// Returns the live dictionary, so a caller's changes persist until the next Parse clears it.
    /// </summary>
    public Dictionary<string, List<Pos2d>> GetTileZones()
    {
        return _tileZones;
    }

    public List<Pos2d> GetArtilleryTiles()
    {
        // Throws KeyNotFoundException if Parse has never run, since the dictionary starts empty.
        return _tileZones["artillery"];
    }

    public List<Pos2d> GetFlankTiles()
    {
        return _tileZones["flank"];
    }

    public List<Pos2d> GetFrontTiles()
    {
        return _tileZones["front"];
    }

    public List<Pos2d> GetSupportTiles()
    {
        return _tileZones["support"];
    }


    public CachedJsonData GetJsonData()
    {
        return _jsonData;
    }

    public string GetCacheDirectory()
    {
        // Together with GetCacheFilename this gives the cache location, config_cache and
        // config.json, apart from the content_cache directory that content holders use.
        return "config_cache";
    }

    public string GetCacheFilename()
    {
        return "config.json";
    }
}
