/*
 * Adds one localization override from a JSON entry. The language, id and text reads must all
 * succeed. AddOverride then stores the text under that language and numeric id, replacing any
 * earlier text for the same pair. A failure logs an error and adds nothing.
 */
using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_LocalizationOverride
{
	public static void ParseEntry(JSONObject entityObject, PlayerData_LocalizationOverrides overrideData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string language = string.Empty;
		int textId = 0;
		string overrideText = string.Empty;
		JSONParserHelper.TryParseField(entityObject, "language", ref language, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "id", ref textId, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "text", ref overrideText, ref hasError, ref errorMessage);
		if (!hasError)
		{
			overrideData.AddOverride(language, textId, overrideText);
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player resource data: {0}", errorMessage));
		}
	}
}
