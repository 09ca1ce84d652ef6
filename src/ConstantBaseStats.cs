/*
 * Fills a ConstantBaseStatsData from a "constantBaseStats" entry: the key, then a "stats" object
 * read as name-to-int pairs and converted to Stat enum keys. Parse failures are collected and
 * logged once.
 */
using System.Collections.Generic;
using Prilalio.Json;
using Simulation;
using UnityEngine;

public class ConstantBaseStatsData
{
    public string Key;
    public Dictionary<Stat, int> Stats = new Dictionary<Stat, int>();
}

public class ConstantBaseStatsDataholder : ContentDataHolder<ConstantBaseStatsData>
{
	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "constantBaseStats";
	}

	protected override void ParseData(ConstantBaseStatsData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = $"JSON Parsing error {DataTypeIdentifier} : ";

		Dictionary<string, int> statsMap = new Dictionary<string, int>();

		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);
		JSONParserHelper.TryGetDictionary(jsonObject, statsMap, "stats", ref parsingError, ref errorMessage);

		// Stats is not cleared first, so stats missing from the JSON keep any earlier values.
		foreach (KeyValuePair<string, int> stat in statsMap)
		{
			// If two names convert to the same Stat, the later pair overwrites the earlier one.
			data.Stats[EnumHelpers.GetStatFromString(stat.Key)] = stat.Value;
		}

		if (parsingError)
		{
			Debug.LogError(errorMessage);
		}
	}
}
