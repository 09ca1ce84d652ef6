/*
 * Fills a PlayerData_Entity from a JSON object. The id, key, xp, grade, level and consumed reads
 * share one error state, and their values are written together only when none of them fails.
 * Otherwise the object is left as it was and an error is logged. subgrade uses its own error
 * state, so a problem there logs only a warning.
 */
using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_Entity
{
	public static PlayerData_Entity ParseEntity(JSONObject entityObject, PlayerData_Entity entityData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string subgradeErrorMessage = string.Empty;
		bool subgradeHasError = false;
		string id = "-1";
		string key = string.Empty;
		int xp = 0;
		int grade = 0;
		int subgrade = 0;
		int level = 1;
		bool consumed = false;
		JSONParserHelper.TryParseField(entityObject, "id", ref id, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "key", ref key, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "xp", ref xp, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "grade", ref grade, ref hasError, ref errorMessage);
		// Because subgrade has a separate error state, a failed subgrade read keeps the local 0.
		// That 0 is still written when the other fields succeed, together with a warning.
		JSONParserHelper.TryParseField(entityObject, "subgrade", ref subgrade, ref subgradeHasError, ref subgradeErrorMessage);
		JSONParserHelper.TryParseField(entityObject, "level", ref level, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "consumed", ref consumed, ref hasError, ref errorMessage);
		// On failure a freshly created entity keeps its defaults, including Consumed false, so
		// PlayerDataParser.Parse keeps it in the store.
		if (!hasError)
		{
			entityData.Id = id;
			entityData.Key = key;
			entityData.Xp = xp;
			entityData.Grade = grade;
			entityData.Subgrade = subgrade;
			entityData.Level = level;
			entityData.Consumed = consumed;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player entitiy data: {0}", errorMessage));
		}
		if (subgradeHasError)
		{
			Debug.LogWarning(string.Format("Warning while parsing player entitiy data: {0}", subgradeErrorMessage));
		}
		return entityData;
	}
}
