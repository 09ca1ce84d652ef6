using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_LocalizationOverride
{
	/// <summary>
	/// Adds one override; an entry with any bad field is skipped and logged.
	/// </summary>
	public static void ParseEntry(JSONObject entityObject, PlayerData_LocalizationOverrides overrideData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string stringVal = string.Empty;
		int stringVal2 = 0;
		string stringVal3 = string.Empty;
		JSONParserHelper.TryParseField(entityObject, "language", ref stringVal, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "id", ref stringVal2, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "text", ref stringVal3, ref hasError, ref errorMessage);
		if (!hasError)
		{
			overrideData.AddOverride(stringVal, stringVal2, stringVal3);
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player resource data: {0}", errorMessage));
		}
	}
}
