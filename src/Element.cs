/*
 * Reads the key and name of an "elements" entry into an ElementData, collecting any parse errors
 * and logging them once.
 */
using UnityEngine;
using Prilalio.Json;

/// <summary>
/// Holds the two string values parsed from one elements entry.
/// </summary>
public class ElementData
{
    public string Key;
    public string Name;
}

public class ElementDataholder : ContentDataHolder<ElementData>
{

	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "elements";
	}

	protected override void ParseData(ElementData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = $"JSON Parsing error {DataTypeIdentifier} : ";
		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);
		JSONParserHelper.TryParseField(jsonObject, "name", ref data.Name, ref parsingError, ref errorMessage);

		if (parsingError)
		{
			Debug.LogError(errorMessage);
		}
	}
}
