using System;
using System.Collections.Generic;
using Prilalio.Cache;
using Prilalio.Json;
using Prilalio.Localization;
using UnityEngine;

/// <summary>
/// Holds one language's translated strings, persisted through the JSON cache, plus runtime
/// overrides that outlive a reload of the translations.
/// </summary>
public class LanguageData : CachedJsonDataHolder
{
    private int                         _version        = 0;
    private bool                        _loaded         = false;

    private CachedJsonData              _jsonData       = new CachedJsonData(); // the json we loaded from cache
    private string 						_language		= string.Empty;

    private Dictionary<int, string>     _translatedText = new Dictionary<int, string>();

    // Overridden text is what we've received from a webservice. If this language data
    // needs to be refreshed, we should keep the override text. Hence we're storing it in
    // a dictionary.
    private Dictionary<int, string>		_overriddenText = new Dictionary<int, string>();  
    
    public bool Loaded
    {
        get { return _loaded; }
    }

    public string LanguageName
    {
        get { return _language; }
    }

    public void Load(JSONObject jsonData)
    {
        if (jsonData == null)
        {
            Debug.LogWarning("LanguageData::Load() - Trying to load null object!");
            return;
        }

        // Parsing runs before the cache write, so the in-memory strings are already filled even if
        // saving to cache does nothing.
        Parse(jsonData);

        // Go through our list and build the cache if it doesn't already exist
        _jsonData.JsonData = jsonData;
        if (_jsonData.JsonData.HasField("version"))
        {
            _jsonData.Version = (int)_jsonData.JsonData.GetField("version").n;
        }

        JsonCacheHelper.SaveToCache(this);
    }

    public void LoadFromCache()
    {
        JsonCacheHelper.LoadFromCache(this);
        // With no cached JSON, nothing is parsed and Loaded stays false.
        if(_jsonData.JsonData != null)
        {
            Parse(_jsonData.JsonData);
        }    
    }

    public JSONObject GetCurrentVersion()
    {
        JSONObject obj = new JSONObject();
        obj.AddField("language", 	_language);
        obj.AddField("version", 	_version);

        return obj;
    }

    /// <summary>
    /// Override text wins over translated text; returns null when neither has the key.
    /// </summary>
    public string GetLocalizedText(int keyId)
    {
		string ret = null;

        // First: Take care of overridden text
		if (_overriddenText.TryGetValue(keyId, out ret))
			return ret;

        // Second: Fall back to the translated text
        if(_translatedText.TryGetValue(keyId, out ret))
            return ret;

        return ret;
    }

	/// <summary>
	/// Overrides live in their own dictionary, so re-parsing language data never clears them.
	/// </summary>
	public void OverrideText(int keyId, string text)
	{
        // First: Set the overridden text
		if (_overriddenText.ContainsKey (keyId))
			_overriddenText [keyId] = text;
		else
			_overriddenText.Add (keyId, text);
	}

    private void Parse(JSONObject jsonData)
    {
        bool parseError                 = false;
        string errorPrefix              = "JSON Parsing error LanguageData : ";                                

        JSONParserHelper.TryParseField(jsonData, "language",    ref _language,          ref parseError, ref errorPrefix);
        JSONParserHelper.TryParseField(jsonData, "version",     ref _version,           ref parseError, ref errorPrefix);

        // Entries are written by uniqueId, so a later duplicate id replaces an earlier one.
        if (jsonData.HasField("value") == true)
        {
            int     temp_unqId  = -1;
            string  temp_text   = string.Empty;

            JSONObject entryList = jsonData.GetField("value");
            foreach (JSONObject entry in entryList.list)
            {
                // The temporaries are declared outside the loop, so an entry missing a field
                // reuses the previous entry's value rather than a default.
                JSONParserHelper.TryParseField(entry, "uniqueId",   ref temp_unqId,     ref parseError, ref errorPrefix);
                JSONParserHelper.TryParseField(entry, "text",       ref temp_text,      ref parseError, ref errorPrefix);

                _translatedText[temp_unqId] = temp_text;
            }
        }

        if (parseError == true)
        {
            Debug.Log(errorPrefix);
        }

        // Loaded is set even when parse errors occurred; errors are only logged.
        _loaded = true;

		LocalizationManager.GetInstance().LangLoaded =  true;
    }

    /// <summary>
    /// Language data does not support per level caching.
    /// </summary>
    public CachedJsonData GetJsonData()
    {
        return _jsonData;
    }

    public string GetCacheDirectory()
    {
        return "language_cache";
    }

    public string GetCacheFilename()
    {
        return "language.json";
    }
}
