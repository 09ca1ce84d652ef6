/*
 * Reads the key, unlocked flag and last started level from a JSON entity into an existing world
 * progress object, and logs an error instead of changing the object if the shared error flag is
 * set during parsing.
 */
using UnityEngine;

public class PlayerDataParser_WorldProgress
{
	public static PlayerData_WorldProgress ParseProgress(Prilalio.Json.JSONObject entityObject, PlayerData_WorldProgress progressData)
	{
		bool isError = false;
		string errorMessage = string.Empty;

		string key = "NONE";
		bool unlocked = false;
		string lastStartedLevel = string.Empty;
		
		// All three calls share isError and errorMessage, so a failure in any field is carried to
		// the check below.
		Prilalio.Json.JSONParserHelper.TryParseField(entityObject, "key", ref key, ref isError, ref errorMessage);
		Prilalio.Json.JSONParserHelper.TryParseField(entityObject, "unlocked", ref unlocked, ref isError, ref errorMessage);
		Prilalio.Json.JSONParserHelper.TryParseField(entityObject, "lastStartedLevel", ref lastStartedLevel, ref isError, ref errorMessage);

		// The fields are copied all together or not at all, so the object never mixes parsed
		// values with stale ones.
		if (!isError)
		{
			progressData.Key = key;
			progressData.Unlocked = unlocked;
			progressData.LastStartedLevel = lastStartedLevel;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player world progress data: {0}", errorMessage));
		}
		
		// The instance that was passed in is returned, whether or not it was updated.
		return progressData;
	}
}
