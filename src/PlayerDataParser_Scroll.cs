using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_Scroll
{
	/// <summary>
	/// Reads one scroll; the server's integer flag becomes a bool.
	/// </summary>
	public static PlayerData_Scroll ParseScroll(JSONObject scrollObject, PlayerData_Scroll scrollData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string stringVal = string.Empty;
		string stringVal2 = "NONE";
		int stringVal3 = 0;
		string stringVal4 = string.Empty;
		JSONParserHelper.TryParseField(scrollObject, "id", ref stringVal, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(scrollObject, "key", ref stringVal2, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(scrollObject, "used", ref stringVal3, ref hasError, ref errorMessage);
		// A null summonedId is skipped so it does not count as an error, leaving an empty string.
		if (scrollObject.HasField("summonedId") && !scrollObject.GetField("summonedId").IsNull)
		{
			JSONParserHelper.TryParseField(scrollObject, "summonedId", ref stringVal4, ref hasError, ref errorMessage);
		}
		if (!hasError)
		{
			scrollData.Id = stringVal;
			scrollData.Key = stringVal2;
			scrollData.SummonedId = stringVal4;
			// Only 1 means used; any other value reads as unused.
			scrollData.Used = stringVal3 == 1;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player scroll data: {0}", errorMessage));
		}
		return scrollData;
	}
}
