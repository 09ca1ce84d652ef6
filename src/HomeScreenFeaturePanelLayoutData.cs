/*
 * Reads a "homeFeaturePanelLayouts" entry into a key and an ordered list of feature keys. Any
 * problems are logged as a warning.
 */
using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;

public class HomeScreenFeaturePanelLayoutData
{
    public string Key;
    /// <summary>
    /// Order follows the JSON array.
    /// </summary>
    public List<string> Features = new List<string>();
}

public class HomeScreenFeaturePanelLayoutDataholder : ContentDataHolder<HomeScreenFeaturePanelLayoutData>
{
	protected override void ParseData(HomeScreenFeaturePanelLayoutData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = string.Empty;
		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);

		JSONObject features = new JSONObject();
		JSONParserHelper.TryGetChildObject(jsonObject, "features", ref features, ref parsingError, ref errorMessage);
		// The list is replaced only when "features" is an array; otherwise earlier features are
		// kept.
		if (!features.IsNull && features.IsArray)
		{
			//Reset collections before adding new elements!
			data.Features.Clear();

			foreach (var feature in features.list)
			{
				// Each array element is read through str, so elements are expected to be strings.
				data.Features.Add(feature.str);
			}
		}

		if (parsingError)
		{
			Debug.LogWarning(string.Format("HomescreenFeaturePanelLayoutDataholder: {0}", errorMessage));
		}
	}

	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "homeFeaturePanelLayouts";
	}
}
