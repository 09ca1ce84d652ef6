/*
 * Stores override texts by language name and numeric text id. AddOverride inserts or replaces a
 * text, marks data present and calls SetDirty. TryGetOverrides hands back the inner dictionary for
 * one language, which PlayerDataParser applies to GameData.Language.
 */
using System.Collections.Generic;

public class PlayerData_LocalizationOverrides : PlayerData_Base
{
	/// <summary>
	/// Set by the first AddOverride. Nothing in this class resets it, so only a fresh instance
	/// starts at false.
	/// </summary>
	private bool _hasLocalizationOverrideData;
	private Dictionary<string, Dictionary<int, string>> _localizationOverrides = new Dictionary<string, Dictionary<int, string>>();

	public bool HasLocalizationOverrideData
	{
		get
		{
			return _hasLocalizationOverrideData;
		}
	}

	public bool TryGetOverrides(string language, out Dictionary<int, string> pairs)
	{
		return _localizationOverrides.TryGetValue(language, out pairs);
	}

	/// <summary>
	/// Example: adding ("en", 5, "A") and then ("en", 5, "B") leaves "B" for id 5 in "en". A new
	/// language gets its own inner dictionary on first use.
	/// </summary>
	public void AddOverride(string language, int id, string text)
	{
		if (!_localizationOverrides.ContainsKey(language))
		{
			_localizationOverrides.Add(language, new Dictionary<int, string>());
			_localizationOverrides[language].Add(id, text);
		}
		else if (!_localizationOverrides[language].ContainsKey(id))
		{
			_localizationOverrides[language].Add(id, text);
		}
		else
		{
			_localizationOverrides[language][id] = text;
		}
		_hasLocalizationOverrideData = true;
		SetDirty();
	}

	protected override string GetHashString()
	{
		return ToString();
	}
}
