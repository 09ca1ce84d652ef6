/*
 * Reads typed values out of parsed GameSparks JSONObject responses, accepting numbers, strings or
 * nulls. The string reader is the fallback for the bool, int and long readers. When a field is not
 * already of the expected JSON type, they convert its text, and when that text is empty they log a
 * warning and return false or -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prilalio.Json
{
	/// <summary>
	/// Helpers for reading values out of Gamesparks Json responses
	/// </summary>
	internal class JSONHelpers
	{
		public JSONHelpers()
		{
		}

		/// <summary>
		/// Reads the nested form {"_id":{"$oid":"..."}} and returns an empty string when either
		/// level is missing or the value is not a string.
		/// </summary>
		public static string GetId(JSONObject jsonObject)
		{
			string id = string.Empty;

			if (jsonObject.HasField("_id"))
			{
				JSONObject jsonIdObject = jsonObject.GetField("_id");
				if (jsonIdObject.HasField("$oid"))
				{
					JSONObject jsonId = jsonIdObject.GetField("$oid");
					if (jsonId.IsString)
					{
						id = jsonIdObject.GetField("$oid").str;
					}
				}
			}
			return id;
		}
			 
		public static JSONObject GetFirstObjectByName(JSONObject response, string name)
		{
			// Returns element 0 of the named field.
			return response.GetField(name)[0];
		}

		public static List<JSONObject> GetListByName(JSONObject response, string name)
		{
			var field = response.GetField(name);
			var list = new List<JSONObject>();
			for(int i = 0; i < field.Count; ++i)
			{
				list.Add(field[i]);
			}
			return list;
		}

		public static bool GetObjectByNameAndIndex(JSONObject response, int index, string name)
		{
			var field = response.GetField(name);
			return (bool)field[index];
		}


		/// <summary>
		/// Strings have surrounding quotes trimmed and a JSON null gives an empty string. Other
		/// types go through ToString, so the number 5 gives "5".
		/// </summary>
		public static string GetStringFromObject(JSONObject result, string field)
		{
			JSONObject str = result.GetField(field);
			if (str.IsString) {
				return str.str.Trim('"');
			} else if (str.IsNull) {
				return string.Empty;
			} else {
				return str.ToString().Trim('"');
			}
		}

		/// <summary>
		/// A value that is not a bool is read as text, and only "1" counts as true. For example,
		/// the string "true" gives false.
		/// </summary>
		public static bool GetBoolFromObject(JSONObject result, string field)
		{
			JSONObject jsonBool = result.GetField(field);
			if (jsonBool.IsBool) {
				return jsonBool.b;
			} else {
				string str = GetStringFromObject(result, field);
				if (str.Length > 0) {
					return str == "1";
				}
				Debug.LogWarning(string.Format("Could not get bool from {0} field in response. field was empty", field));
				return false;
			}
		}

		/// <summary>
		/// A numeric value is cast, which drops any fraction, so 3.9 gives 3. Text goes through
		/// int.Parse, which throws on non-numeric text.
		/// </summary>
		public static int GetIntFromObject(JSONObject result, string field)
		{
			JSONObject jsonInt = result.GetField(field);
			if (jsonInt.IsNumber) {
				Debug.LogWarning(string.Format("Possible value corruption {0} field in response: int was stored as a float", field));
				return (int)jsonInt.n;
			} else {
				string str = GetStringFromObject(result, field);
				if (str.Length > 0) {
					return int.Parse (str);
				}
				Debug.LogWarning(string.Format("Could not get int from {0} field in response: field was empty", field));
				return -1;
			}
		}

		/// <summary>
		/// Same as GetIntFromObject but for long values, returning -1L when the text is empty.
		/// </summary>
		public static long GetLongFromObject(JSONObject result, string field)
		{
			JSONObject jsonLong = result.GetField(field);
			if (jsonLong.IsNumber) {
				Debug.LogWarning(string.Format("Possible value truncation {0} field in response. int64 was stored as a float", field));
				return (long)jsonLong.n;
			} else {
				string str = GetStringFromObject(result, field);
				if (str.Length > 0) {
					return long.Parse (str);
				} 
				Debug.LogWarning(string.Format("Could not get long from {0} field in response. field was empty", field));
				return -1L;
			}
		}

	}

}
