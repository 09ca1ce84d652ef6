/*
 * Compares the client's estimate of server time with the server's own value: a click records the
 * local estimate, fires a stateless "getServerTime" event, and the reply handler logs the expected
 * value, the received value and their difference.
 */
using UnityEngine;

using Prilalio.Json;
using Prilalio.Networking;

public class GetServerTime : MonoBehaviour
{
	public void OnClick()
	{
		// The estimate is taken before the request goes out, so the logged difference also
		// includes the round trip.
		_expectedServerTime = GameData.Player.GetCurrentServerTime();

		// Ping server for server time
		GameSparksEventHandler.StatelessEventCall("getServerTime", (jsonObject) =>
		{
			SetServerTime(jsonObject);
		});
	}

	private void SetServerTime(JSONObject jsonObject)
	{
		long serverTime = 0;

		JSONObject rootScriptData = new JSONObject();
		if (Prilalio.Json.JSONParserHelper.TryGetChildObject(jsonObject, "scriptData", ref rootScriptData))
		{
			JSONObject responseData = new JSONObject();
			if (Prilalio.Json.JSONParserHelper.TryGetChildObject(rootScriptData, "responseData", ref responseData))
			{
				string serverTimeString = string.Empty;
				if (Prilalio.Json.JSONParserHelper.TryParseField(responseData, "time", ref serverTimeString))
				{
					// If "time" is absent, serverTime stays 0 and the logged difference equals the
					// expected value; text that is not a number makes long.Parse throw.
					serverTime = long.Parse(serverTimeString);
				}

				Debug.Log(string.Format("ServerTime - Diff: {0} Expected: {1} Received: {2}", _expectedServerTime - serverTime, _expectedServerTime, serverTime));
			}
		}
	}

	private long _expectedServerTime = 0;
}
