using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_CampaignProgress
{
	/// <summary>
	/// Fills and returns the passed record; on any field error it is left unchanged.
	/// </summary>
	public static PlayerData_CampaignProgress ParseProgress(JSONObject entityObject, PlayerData_CampaignProgress progressData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		// Used when key is absent; a value that fails to parse sets the error instead.
		string stringVal2 = "NONE";
		bool stringVal3 = false;
		string stringVal4 = string.Empty;
		JSONParserHelper.TryParseField(entityObject, "key", ref stringVal2, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "unlocked", ref stringVal3, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "lastStartedWorld", ref stringVal4, ref hasError, ref errorMessage);
		if (!hasError)
		{
			progressData.Key = stringVal2;
			progressData.Unlocked = stringVal3;
			progressData.LastStartedWorld = stringVal4;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player campaign progress data: {0}", errorMessage));
		}
		return progressData;
	}
}
