using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_LevelProgress
{
	/// <summary>
	/// Returns the stored progress whose key matches "levelInProgress", otherwise the record passed
	/// in.
	/// </summary>
	public static PlayerData_LevelProgress SetLevelInProgress(JSONObject progressObject, PlayerData_LevelProgress progressData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string stringVal = string.Empty;
		JSONParserHelper.TryParseField(progressObject, "levelInProgress", ref stringVal, ref hasError, ref errorMessage);
		PlayerData_LevelProgress levelProgressData = GameData.Player.GetLevelProgressData(stringVal);
		if (levelProgressData != null)
		{
			progressData = levelProgressData;
		}
		if (hasError)
		{
			Debug.LogError(errorMessage);
		}
		return progressData;
	}

	/// <summary>
	/// Deployments, entities and drops are written as they are read; only key, state and won wait
	/// for an error-free parse.
	/// </summary>
	public static PlayerData_LevelProgress ParseProgress(JSONObject progressObject, PlayerData_LevelProgress progressData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string stringVal = "NONE";
		int stringVal2 = 0;
		bool stringVal3 = false;
		JSONParserHelper.TryParseField(progressObject, "key", ref stringVal, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(progressObject, "state", ref stringVal2, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(progressObject, "won", ref stringVal3, ref hasError, ref errorMessage);
		if (progressObject.HasField("lastDeploymentPositions"))
		{
			JSONObject field = progressObject.GetField("lastDeploymentPositions");
			if (!field.IsNull && field.IsArray)
			{
				int count = field.list.Count;
				// Sized by entry count and filled by each entry's own index, so indices must cover
				// 0..count-1.
				progressData.LastDeployments = new LevelProgressDeploymentData[count];
				for (int i = 0; i < field.list.Count; i++)
				{
					int stringVal4 = -1;
					string stringVal5 = string.Empty;
					int stringVal6 = -1;
					int stringVal7 = -1;
					JSONObject jSONObject = field.list[i];
					JSONParserHelper.TryParseField(jSONObject, "index", ref stringVal4, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(jSONObject, "id", ref stringVal5, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(jSONObject, "x", ref stringVal6, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(jSONObject, "z", ref stringVal7, ref hasError, ref errorMessage);
					LevelProgressDeploymentData levelProgressDeploymentData = new LevelProgressDeploymentData();
					levelProgressDeploymentData.id = stringVal5;
					levelProgressDeploymentData.index = stringVal4;
					levelProgressDeploymentData.x = stringVal6;
					levelProgressDeploymentData.z = stringVal7;
					// Index -1 from a missing field, or one at or past the count, throws here.
					progressData.LastDeployments[stringVal4] = levelProgressDeploymentData;
				}
			}
		}
		if (progressObject.HasField("lastEntities"))
		{
			JSONObject field2 = progressObject.GetField("lastEntities");
			if (!field2.IsNull && field2.IsArray)
			{
				int count2 = field2.list.Count;
				// Same rule as deployments: each index must fall within the entry count.
				progressData.LastEntities = new string[count2];
				for (int j = 0; j < field2.list.Count; j++)
				{
					int stringVal8 = -1;
					string stringVal9 = string.Empty;
					JSONObject jSONObject2 = field2.list[j];
					JSONParserHelper.TryParseField(jSONObject2, "index", ref stringVal8, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(jSONObject2, "id", ref stringVal9, ref hasError, ref errorMessage);
					progressData.LastEntities[stringVal8] = stringVal9;
				}
			}
		}
		if (progressObject.HasField("drops"))
		{
			JSONObject field3 = progressObject.GetField("drops");
			if (!field3.IsNull && field3.IsArray)
			{
				foreach (JSONObject item in field3.list)
				{
					LootDrop lootDrop = new LootDrop();
					// Unknown or missing type keeps the enum default.
					if (item.HasField("type"))
					{
						string text = item.GetField("type").str;
						if (text == "RESOURCE")
						{
							lootDrop.DropType = LootDropType.RESOURCE;
						}
						else if (text == "SCROLL")
						{
							lootDrop.DropType = LootDropType.SCROLL;
						}
						else if (text == "ENTITY")
						{
							lootDrop.DropType = LootDropType.ENTITY;
						}
					}
					// Id and resourceKey each apply to a different drop type; absent ones stay
					// null.
					JSONParserHelper.TryParseField(item, "id", ref lootDrop.Id, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(item, "resourceKey", ref lootDrop.Key, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(item, "amount", ref lootDrop.Amount, ref hasError, ref errorMessage);
					// Drops are appended, so parsing the same object twice into one record
					// duplicates them.
					progressData.AddDrop(lootDrop);
				}
			}
		}
		if (!hasError)
		{
			progressData.Key = stringVal;
			// The state arrives as an integer and is cast straight to the enum.
			progressData.ProgressState = (LevelProgressState)stringVal2;
			progressData.Won = stringVal3;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player entitiy data: {0}", errorMessage));
		}
		return progressData;
	}
}
