/*
 * Reads level progress from JSON. SetLevelInProgress resolves a "levelInProgress" key to a record
 * already held by GameData.Player. ParseProgress fills one PlayerData_LevelProgress with its key,
 * state and win flag, plus optional deployment positions, last entity ids and loot drops. One
 * error state covers every read. Only key, state and won depend on it, while the array sections
 * are written as they are read.
 */
using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser_LevelProgress
{
	/// <summary>
	/// Returns the stored record for the key when GameData.Player has one, and otherwise the
	/// progressData passed in, unchanged. A read error is logged but does not stop the lookup.
	/// </summary>
	public static PlayerData_LevelProgress SetLevelInProgress(JSONObject progressObject, PlayerData_LevelProgress progressData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		string levelInProgressKey = string.Empty;
		JSONParserHelper.TryParseField(progressObject, "levelInProgress", ref levelInProgressKey, ref hasError, ref errorMessage);
		PlayerData_LevelProgress levelProgressData = GameData.Player.GetLevelProgressData(levelInProgressKey);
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

	public static PlayerData_LevelProgress ParseProgress(JSONObject progressObject, PlayerData_LevelProgress progressData)
	{
		string errorMessage = string.Empty;
		bool hasError = false;
		// Key, state and won are held in locals. They are applied together at the end only when no
		// read failed, including the reads inside the arrays below.
		string key = "NONE";
		int state = 0;
		bool won = false;
		JSONParserHelper.TryParseField(progressObject, "key", ref key, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(progressObject, "state", ref state, ref hasError, ref errorMessage);
		JSONParserHelper.TryParseField(progressObject, "won", ref won, ref hasError, ref errorMessage);
		if (progressObject.HasField("lastDeploymentPositions"))
		{
			JSONObject lastDeploymentPositionsField = progressObject.GetField("lastDeploymentPositions");
			if (!lastDeploymentPositionsField.IsNull && lastDeploymentPositionsField.IsArray)
			{
				// The array is sized to the element count, and each entry lands at the slot named
				// by its "index". Indices are therefore expected to run from zero to count minus
				// one, in any order. Example: three entries with indices 2, 0, 1 fill slots 2, 0
				// and 1.
				int count = lastDeploymentPositionsField.list.Count;
				progressData.LastDeployments = new LevelProgressDeploymentData[count];
				for (int i = 0; i < lastDeploymentPositionsField.list.Count; i++)
				{
					int deploymentIndex = -1;
					string deploymentId = string.Empty;
					int posX = -1;
					int posZ = -1;
					JSONObject deploymentJson = lastDeploymentPositionsField.list[i];
					JSONParserHelper.TryParseField(deploymentJson, "index", ref deploymentIndex, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(deploymentJson, "id", ref deploymentId, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(deploymentJson, "x", ref posX, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(deploymentJson, "z", ref posZ, ref hasError, ref errorMessage);
					LevelProgressDeploymentData levelProgressDeploymentData = new LevelProgressDeploymentData();
					levelProgressDeploymentData.id = deploymentId;
					levelProgressDeploymentData.index = deploymentIndex;
					levelProgressDeploymentData.x = posX;
					levelProgressDeploymentData.z = posZ;
					progressData.LastDeployments[deploymentIndex] = levelProgressDeploymentData;
				}
			}
		}
		if (progressObject.HasField("lastEntities"))
		{
			JSONObject lastEntitiesField = progressObject.GetField("lastEntities");
			if (!lastEntitiesField.IsNull && lastEntitiesField.IsArray)
			{
				int entityCount = lastEntitiesField.list.Count;
				// The same slot rule as for deployments applies: each id goes into LastEntities at
				// its "index".
				progressData.LastEntities = new string[entityCount];
				for (int j = 0; j < lastEntitiesField.list.Count; j++)
				{
					int entityIndex = -1;
					string entityId = string.Empty;
					JSONObject entityJson = lastEntitiesField.list[j];
					JSONParserHelper.TryParseField(entityJson, "index", ref entityIndex, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(entityJson, "id", ref entityId, ref hasError, ref errorMessage);
					progressData.LastEntities[entityIndex] = entityId;
				}
			}
		}
		if (progressObject.HasField("drops"))
		{
			JSONObject dropsField = progressObject.GetField("drops");
			if (!dropsField.IsNull && dropsField.IsArray)
			{
				// Drops are appended through AddDrop, so drops already on progressData are kept.
				// Parsing into the same record again adds to its list.
				foreach (JSONObject dropJson in dropsField.list)
				{
					LootDrop lootDrop = new LootDrop();
					// Only the three known type strings set DropType. Any other value, or a
					// missing "type", leaves the enum's default.
					if (dropJson.HasField("type"))
					{
						string dropType = dropJson.GetField("type").str;
						if (dropType == "RESOURCE")
						{
							lootDrop.DropType = LootDropType.RESOURCE;
						}
						else if (dropType == "SCROLL")
						{
							lootDrop.DropType = LootDropType.SCROLL;
						}
						else if (dropType == "ENTITY")
						{
							lootDrop.DropType = LootDropType.ENTITY;
						}
					}
					JSONParserHelper.TryParseField(dropJson, "id", ref lootDrop.Id, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(dropJson, "resourceKey", ref lootDrop.Key, ref hasError, ref errorMessage);
					JSONParserHelper.TryParseField(dropJson, "amount", ref lootDrop.Amount, ref hasError, ref errorMessage);
					progressData.AddDrop(lootDrop);
				}
			}
		}
		if (!hasError)
		{
			progressData.Key = key;
			// The integer state is cast directly to LevelProgressState.
			progressData.ProgressState = (LevelProgressState)state;
			progressData.Won = won;
		}
		else
		{
			Debug.LogError(string.Format("Failed to parse player entitiy data: {0}", errorMessage));
		}
		return progressData;
	}
}
