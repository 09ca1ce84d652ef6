using Prilalio.Json;
using UnityEngine;

/// <summary>
/// Reads one entity; subgrade problems only warn, other field errors leave the record unchanged.
/// </summary>
public class PlayerDataParser_Entity
{
	public static PlayerData_Entity ParseEntity(JSONObject entityObject, PlayerData_Entity entityData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string errorMessage2 = string.Empty;
		bool hasError2 = false;
		// Defaults apply when a field is absent: id -1, xp, grade and subgrade 0, level 1.
		string stringVal = "-1";
		string stringVal2 = string.Empty;
		int stringVal3 = 0;
		int stringVal4 = 0;
		int stringVal5 = 0;
		int stringVal6 = 1;
		bool stringVal7 = false;
		JSONParserHelper.TryParseField(entityObject, "id", ref stringVal, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "key", ref stringVal2, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "xp", ref stringVal3, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "grade", ref stringVal4, ref hasError, ref errorMessage);
		// Separate error state, so a missing or bad subgrade does not block the other fields.
		JSONParserHelper.TryParseField(entityObject, "subgrade", ref stringVal5, ref hasError2, ref errorMessage2);
		JSONParserHelper.TryParseField(entityObject, "level", ref stringVal6, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "consumed", ref stringVal7, ref hasError, ref errorMessage);
		if (!hasError)
		{
			entityData.Id = stringVal;
			entityData.Key = stringVal2;
			entityData.Xp = stringVal3;
			entityData.Grade = stringVal4;
			entityData.Subgrade = stringVal5;
			entityData.Level = stringVal6;
			entityData.Consumed = stringVal7;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player entitiy data: {0}", errorMessage));
		}
		if (hasError2)
		{
			Debug.LogWarning(string.Format("Warning while parsing player entitiy data: {0}", errorMessage2));
		}
		return entityData;
	}
}
