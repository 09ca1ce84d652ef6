/*
 * Fills a PlayerData_Resource with its key, amount and last regeneration time. All three are
 * written only when the key, amount and any fallback lastRegen read succeed; otherwise an error is
 * logged. The same instance is returned.
 */
using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_Resource
{
	public static PlayerData_Resource ParseResource(JSONObject entityObject, PlayerData_Resource resourceData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string key = "NONE";
		int amount = 0;
		long lastRegen = 0L;
		JSONParserHelper.TryParseField(entityObject, "key", ref key, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "amount", ref amount, ref hasError, ref errorMessage);
		bool lastRegenFromString = false;
		string lastRegenString = string.Empty;
		// "lastRegenString" is tried first, through the overload without error state, so its
		// absence or non-numeric text raises no error. Example: "12345" gives 12345 and skips
		// "lastRegen", while "abc" falls back to the numeric field.
		if (JSONParserHelper.TryParseField(entityObject, "lastRegenString", ref lastRegenString) && long.TryParse(lastRegenString, out lastRegen))
		{
			lastRegenFromString = true;
		}
		if (!lastRegenFromString)
		{
			JSONParserHelper.TryParseField(entityObject, "lastRegen", ref lastRegen, ref hasError, ref errorMessage);
		}
		if (!hasError)
		{
			resourceData.Key = key;
			resourceData.Amount = amount;
			resourceData.LastRegen = lastRegen;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player resource data: {0}", errorMessage));
		}
		return resourceData;
	}
}
