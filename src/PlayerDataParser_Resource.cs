using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_Resource
{
	/// <summary>
	/// Reads one resource; on any error the record is left unchanged.
	/// </summary>
	public static PlayerData_Resource ParseResource(JSONObject entityObject, PlayerData_Resource resourceData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string stringVal2 = "NONE";
		int stringVal3 = 0;
		long stringVal4 = 0L;
		JSONParserHelper.TryParseField(entityObject, "key", ref stringVal2, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "amount", ref stringVal3, ref hasError, ref errorMessage);
		bool flag = false;
		string value = string.Empty;
		// A string form is tried first so large timestamps are not lost; this try does not set the
		// error.
		if (JSONParserHelper.TryParseField(entityObject, "lastRegenString", ref value) && long.TryParse(value, out stringVal4))
		{
			flag = true;
		}
		// The numeric field is a fallback used only when the string form is missing or not a
		// number.
		if (!flag)
		{
			JSONParserHelper.TryParseField(entityObject, "lastRegen", ref stringVal4, ref hasError, ref errorMessage);
		}
		if (!hasError)
		{
			resourceData.Key = stringVal2;
			resourceData.Amount = stringVal3;
			resourceData.LastRegen = stringVal4;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player resource data: {0}", errorMessage));
		}
		return resourceData;
	}
}
