/*
 * Parses "homeFeatures" entries into HomeScreenFeatureData: a key, a target, header and
 * description text ids, and a list of function descriptions. Each function description has a name
 * and an argument dictionary. Unlike most holders, the message starts empty and problems are
 * logged as a warning prefixed with the holder name.
 */
using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;

public class HomeScreenFeatureFunctionDesc
{
    public string FunctionName;
    /// <summary>
    /// Values are plain objects, so callers must cast them to the type they expect.
    /// </summary>
    public Dictionary<string, object> Arguments = new Dictionary<string, object>();
}

public class HomeScreenFeatureData
{
    public string Key;
    public string Target;
    /// <summary>
    /// Text id read from the "header" field.
    /// </summary>
    public int HeaderTextUID;
    /// <summary>
    /// Text id read from the "desc" field.
    /// </summary>
    public int DescriptionTextUID;
    public List<HomeScreenFeatureFunctionDesc> Functions = new List<HomeScreenFeatureFunctionDesc>();
}

public class HomeScreenFeatureDataholder : ContentDataHolder<HomeScreenFeatureData>
{
	protected override void ParseData(HomeScreenFeatureData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		// Starts empty rather than with the identifier prefix, since the log call adds its own
		// prefix.
		string errorMessage = string.Empty;
		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);
		JSONParserHelper.TryParseField(jsonObject, "target", ref data.Target, ref parsingError, ref errorMessage);

		JSONParserHelper.TryParseField(jsonObject, "header", ref data.HeaderTextUID, ref parsingError, ref errorMessage);
		JSONParserHelper.TryParseField(jsonObject, "desc", ref data.DescriptionTextUID, ref parsingError, ref errorMessage);
		JSONParserHelper.TryParseField(jsonObject, "target", ref data.Target, ref parsingError, ref errorMessage);

		// Functions are appended without clearing, so repeated parsing into the same data adds
		// duplicates.
		if (jsonObject.HasField("functions"))
		{
			JSONObject functions = new JSONObject();
			JSONParserHelper.TryGetChildObject(jsonObject, "functions", ref functions, ref parsingError, ref errorMessage);
			if (!functions.IsNull && functions.IsArray)
			{
				foreach (var function in functions.list)
				{
					HomeScreenFeatureFunctionDesc functionDesc = new HomeScreenFeatureFunctionDesc();
					JSONParserHelper.TryParseField(function, "functionName", ref functionDesc.FunctionName, ref parsingError, ref errorMessage);
					// Arguments are read straight into the description's own dictionary.
					JSONParserHelper.TryGetDictionary(function, functionDesc.Arguments, "arguments", ref parsingError, ref errorMessage);
					data.Functions.Add(functionDesc);
				}
			}
		}

		if (parsingError)
		{
			Debug.LogWarning(string.Format("HomescreenFeatureDataholder: {0}", errorMessage));
		}
	}

	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "homeFeatures";
	}
}
