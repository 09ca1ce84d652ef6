/*
 * Copies the key, unlocked flag and last started world from one JSON object onto a campaign
 * progress record. All three reads share one error state. If any read fails, nothing is written,
 * the record keeps its previous values and an error is logged. The instance passed in is returned.
 */
using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_CampaignProgress
{
	public static PlayerData_CampaignProgress ParseProgress(JSONObject entityObject, PlayerData_CampaignProgress progressData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string key = "NONE";
		bool unlocked = false;
		string lastStartedWorld = string.Empty;
		JSONParserHelper.TryParseField(entityObject, "key", ref key, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "unlocked", ref unlocked, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(entityObject, "lastStartedWorld", ref lastStartedWorld, ref hasError, ref errorMessage);
		if (!hasError)
		{
			progressData.Key = key;
			progressData.Unlocked = unlocked;
			progressData.LastStartedWorld = lastStartedWorld;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player campaign progress data: {0}", errorMessage));
		}
		return progressData;
	}
}
