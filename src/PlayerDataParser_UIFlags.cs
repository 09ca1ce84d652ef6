/*
 * Turns a JSON array into a string array of UI test flags, one slot per element. Null or non-array
 * input returns null and logs an error.
 */
using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_UIFlags
{
	public static string[] ParseFlags(JSONObject flagList)
	{
		string[] result = null;
		if (flagList.IsNull || !flagList.IsArray)
		{
			Debug.LogError(string.Format("Failed to parse UI AB test flags"));
			return result;
		}
		result = new string[flagList.list.Count];
		for (int i = 0; i < flagList.list.Count; i++)
		{
			JSONObject flagJson = flagList.list[i];
			// A non-string element leaves its slot null rather than shrinking the array.
			if (flagJson.IsString)
			{
				result[i] = flagJson.str;
			}
		}
		return result;
	}
}
