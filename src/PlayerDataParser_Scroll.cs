/*
 * Fills a PlayerData_Scroll from JSON. The id, key, used and any summonedId reads share one error
 * state, and all fields are written together only when none fails. Otherwise the scroll is left
 * unchanged and an error is logged.
 */
using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_Scroll
{
	public static PlayerData_Scroll ParseScroll(JSONObject scrollObject, PlayerData_Scroll scrollData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string id = string.Empty;
		string key = "NONE";
		int used = 0;
		string summonedId = string.Empty;
		JSONParserHelper.TryParseField(scrollObject, "id", ref id, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(scrollObject, "key", ref key, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(scrollObject, "used", ref used, ref hasError, ref errorMessage);
		// summonedId is read only when it is present and not null, so an unsummoned scroll keeps
		// the empty string without raising an error.
		if (scrollObject.HasField("summonedId") && !scrollObject.GetField("summonedId").IsNull)
		{
			JSONParserHelper.TryParseField(scrollObject, "summonedId", ref summonedId, ref hasError, ref errorMessage);
		}
		if (!hasError)
		{
			scrollData.Id = id;
			scrollData.Key = key;
			scrollData.SummonedId = summonedId;
			// used is an integer, and only 1 counts as used, so 0, 2 or -1 all give false.
			scrollData.Used = used == 1;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player scroll data: {0}", errorMessage));
		}
		return scrollData;
	}
}
