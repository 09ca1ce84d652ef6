/*
 * Applies a player JSON payload to the shared GameData.Player store. Every top-level field is
 * optional, and Parse handles them in a fixed order. It hands each array element to the matching
 * per-type parser and writes the results through GameData.Player's add and lookup methods. Array
 * sections that are present set a DataTypeFlag bit, and one PlayerDataChanged call with the
 * combined bits is made at the end. The levelInProgress key is read before levelProgression so
 * that the matching entry can also fill CurrentLevelProgress.
 */
using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;

public class PlayerDataParser
{
	/// <summary>
	/// A null payload returns at once, with no changes and no notification.
	/// </summary>
	public static void Parse(JSONObject dataObject)
	{
		if (dataObject == null)
		{
			return;
		}
		// These are passed by ref to the account and tutorial field reads throughout this method.
		string errorMessage = string.Empty;
		bool hasError = false;
		// Bits are added only by the array sections below. Account fields, level in progress,
		// setup, deployments, UI flags and localization leave it unchanged, so a payload holding
		// only those triggers no PlayerDataChanged.
		PlayerData.DataTypeFlag playerDataTypeFlags = (PlayerData.DataTypeFlag)0u;
		PlayerData_Account accountData = GameData.Player.GetAccountData();
		if (dataObject.HasField("playerId"))
		{
			string playerId = string.Empty;
			JSONParserHelper.TryParseField(dataObject, "playerId", ref playerId, ref hasError, ref errorMessage);
			if (!hasError)
			{
				accountData.UID = playerId;
			}
		}
		if (dataObject.HasField("displayName"))
		{
			string displayName = string.Empty;
			JSONParserHelper.TryParseField(dataObject, "displayName", ref displayName, ref hasError, ref errorMessage);
			if (!hasError)
			{
				accountData.DisplayName = displayName;
			}
		}
		if (dataObject.HasField("lastLoginTimestamp"))
		{
			string lastLoginTimestampText = string.Empty;
			JSONParserHelper.TryParseField(dataObject, "lastLoginTimestamp", ref lastLoginTimestampText, ref hasError, ref errorMessage);
			// The timestamp arrives as text and is converted with long.TryParse. Non-numeric text
			// keeps the previous LastLoginTimestamp and logs an error.
			if (!hasError)
			{
				long lastLoginTimestamp = 0L;
				if (long.TryParse(lastLoginTimestampText, out lastLoginTimestamp))
				{
					accountData.LastLoginTimestamp = lastLoginTimestamp;
				}
				else
				{
					Debug.LogError("Failed to parse login timestamp, all timers in the game will be... not good!");
				}
			}
		}
		// Each resource becomes a fresh object handed to AddResource under its parsed key. The
		// Resource bit is set even for an empty array.
		if (dataObject.HasField("resources"))
		{
			JSONObject resourcesField = dataObject.GetField("resources");
			if (resourcesField.IsArray && !resourcesField.IsNull)
			{
				foreach (JSONObject resourceJson in resourcesField.list)
				{
					PlayerData_Resource pData = new PlayerData_Resource();
					PlayerDataParser_Resource.ParseResource(resourceJson, pData);
					GameData.Player.AddResource(pData.Key, pData);
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.Resource;
			}
		}
		if (dataObject.HasField("entities"))
		{
			JSONObject entitiesField = dataObject.GetField("entities");
			if (entitiesField.IsArray && !entitiesField.IsNull)
			{
				// Elements without an "id" are skipped. An existing entity with the same id is
				// updated in place rather than replaced. One whose parsed Consumed is true is
				// removed from the store right after parsing.
				foreach (JSONObject entityJson in entitiesField.list)
				{
					string entityId = null;
					if (JSONParserHelper.TryParseField(entityJson, "id", ref entityId))
					{
						PlayerData_Entity playerData_Entity = GameData.Player.GetEntityData(entityId);
						if (playerData_Entity == null)
						{
							playerData_Entity = new PlayerData_Entity();
							GameData.Player.AddEntity(entityId, playerData_Entity);
						}
						PlayerDataParser_Entity.ParseEntity(entityJson, playerData_Entity);
						if (playerData_Entity.Consumed)
						{
							GameData.Player.RemoveEntity(entityId);
						}
					}
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.Entity;
			}
		}
		string levelInProgressKey = string.Empty;
		// A string value is kept as the key to match in levelProgression below. An object value is
		// parsed straight into CurrentLevelProgress. A null or any other type changes nothing.
		if (dataObject.HasField("levelInProgress"))
		{
			JSONObject levelInProgressField = dataObject.GetField("levelInProgress");
			if (!levelInProgressField.IsNull)
			{
				if (levelInProgressField.IsString)
				{
					levelInProgressKey = levelInProgressField.str;
				}
				if (levelInProgressField.IsObject)
				{
					PlayerDataParser_LevelProgress.ParseProgress(levelInProgressField, GameData.Player.CurrentLevelProgress);
				}
			}
		}
		if (dataObject.HasField("levelProgression"))
		{
			JSONObject levelProgressionField = dataObject.GetField("levelProgression");
			if (levelProgressionField.IsArray && !levelProgressionField.IsNull)
			{
				foreach (JSONObject levelProgressJson in levelProgressionField.list)
				{
					PlayerData_LevelProgress playerData_LevelProgress = new PlayerData_LevelProgress();
					PlayerDataParser_LevelProgress.ParseProgress(levelProgressJson, playerData_LevelProgress);
					GameData.Player.AddLevelProgress(playerData_LevelProgress);
					// When the key matches, the same JSON is parsed a second time into
					// CurrentLevelProgress. Example: levelInProgress "L3" and an entry with key
					// "L3" give both a new stored progress and an updated current one. With no
					// levelInProgress field the key is empty, so only entries whose key is the
					// empty string match.
					if (playerData_LevelProgress.Key.Equals(levelInProgressKey))
					{
						PlayerDataParser_LevelProgress.ParseProgress(levelProgressJson, GameData.Player.CurrentLevelProgress);
					}
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.ProgressLevel;
			}
		}
		if (dataObject.HasField("worldProgression"))
		{
			JSONObject worldProgressionField = dataObject.GetField("worldProgression");
			if (worldProgressionField.IsArray && !worldProgressionField.IsNull)
			{
				foreach (JSONObject worldProgressJson in worldProgressionField.list)
				{
					PlayerData_WorldProgress playerData_WorldProgress = new PlayerData_WorldProgress();
					PlayerDataParser_WorldProgress.ParseProgress(worldProgressJson, playerData_WorldProgress);
					GameData.Player.AddWorldProgress(playerData_WorldProgress);
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.ProgressWorld;
			}
		}
		if (dataObject.HasField("tutorialProgression"))
		{
			JSONObject tutorialProgressionField = dataObject.GetField("tutorialProgression");
			if (tutorialProgressionField.IsArray && !tutorialProgressionField.IsNull)
			{
				foreach (JSONObject tutorialProgressJson in tutorialProgressionField.list)
				{
					// The tutorial key is read with the shared error state, so an element without
					// "Key" is looked up under the empty string. A missing entry is created and
					// added before its step is read.
					string tutorialKey = string.Empty;
					JSONParserHelper.TryParseField(tutorialProgressJson, "Key", ref tutorialKey, ref hasError, ref errorMessage);
					PlayerData_TutorialProgress playerData_TutorialProgress = GameData.Player.GetTutorialProgress(tutorialKey);
					if (playerData_TutorialProgress == null)
					{
						playerData_TutorialProgress = new PlayerData_TutorialProgress();
						playerData_TutorialProgress.Key = tutorialKey;
						GameData.Player.AddTutorialProgress(playerData_TutorialProgress);
					}
					if (playerData_TutorialProgress != null)
					{
						// "Step" is written by ref straight into the public _value field.
						JSONParserHelper.TryParseField(tutorialProgressJson, "Step", ref playerData_TutorialProgress._value, ref hasError, ref errorMessage);
					}
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.Tutorial;
			}
		}
		if (dataObject.HasField("campaignProgression"))
		{
			JSONObject campaignProgressionField = dataObject.GetField("campaignProgression");
			if (campaignProgressionField.IsArray && !campaignProgressionField.IsNull)
			{
				foreach (JSONObject campaignProgressJson in campaignProgressionField.list)
				{
					PlayerData_CampaignProgress pData = new PlayerData_CampaignProgress();
					PlayerDataParser_CampaignProgress.ParseProgress(campaignProgressJson, pData);
					GameData.Player.AddCampaignProgress(pData);
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.ProgressCampaign;
			}
		}
		if (dataObject.HasField("scrolls"))
		{
			JSONObject scrollsField = dataObject.GetField("scrolls");
			if (scrollsField.IsArray && !scrollsField.IsNull)
			{
				foreach (JSONObject scrollJson in scrollsField.list)
				{
					PlayerData_Scroll pData = new PlayerData_Scroll();
					PlayerDataParser_Scroll.ParseScroll(scrollJson, pData);
					GameData.Player.AddScroll(pData.Id, pData);
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.Scroll;
			}
		}
		if (dataObject.HasField("lastLevelSetup"))
		{
			// The setup is reset to empty whenever the field is present, so a null or non-array
			// value clears it.
			GameData.Player.LastLevelSetup = new string[0];
			JSONObject lastLevelSetupField = dataObject.GetField("lastLevelSetup");
			if (lastLevelSetupField.IsArray && !lastLevelSetupField.IsNull)
			{
				// The array is sized by the element count, and each id is stored at the slot given
				// by its "index", not by list position. Example:
				// [{index:1,id:"a"},{index:0,id:"b"}] gives ["b","a"].
				GameData.Player.LastLevelSetup = new string[lastLevelSetupField.Count];
				foreach (JSONObject setupEntryJson in lastLevelSetupField.list)
				{
					string setupErrorMessage = string.Empty;
					bool setupHasError = false;
					int setupIndex = -1;
					string setupEntityId = string.Empty;
					JSONParserHelper.TryParseField(setupEntryJson, "index", ref setupIndex, ref setupHasError, ref setupErrorMessage);
					JSONParserHelper.TryParseField(setupEntryJson, "id", ref setupEntityId, ref setupHasError, ref setupErrorMessage);
					if (!setupHasError)
					{
						GameData.Player.LastLevelSetup[setupIndex] = setupEntityId;
						continue;
					}
					// One failed element discards the whole setup, leaves an empty array and stops
					// reading.
					Debug.LogError(string.Format("Failed to parse last level setup: {0}", setupErrorMessage));
					GameData.Player.LastLevelSetup = new string[0];
					break;
				}
			}
		}
		if (dataObject.HasField("lastLevelDeployment"))
		{
			// The list is cleared whenever the field is present. It is cleared again at the first
			// element whose x, z, index or id read fails, and reading stops, so a partial array is
			// never kept.
			GameData.Player.LastLevelDeployments.Clear();
			JSONObject lastLevelDeploymentField = dataObject.GetField("lastLevelDeployment");
			if (lastLevelDeploymentField.IsArray && !lastLevelDeploymentField.IsNull)
			{
				foreach (JSONObject deploymentJson in lastLevelDeploymentField.list)
				{
					string deploymentErrorMessage = string.Empty;
					bool deploymentHasError = false;
					int deploymentIndex = -1;
					string deploymentId = string.Empty;
					int posX = -1;
					int posZ = -1;
					JSONParserHelper.TryParseField(deploymentJson, "x", ref posX, ref deploymentHasError, ref deploymentErrorMessage);
					JSONParserHelper.TryParseField(deploymentJson, "z", ref posZ, ref deploymentHasError, ref deploymentErrorMessage);
					JSONParserHelper.TryParseField(deploymentJson, "index", ref deploymentIndex, ref deploymentHasError, ref deploymentErrorMessage);
					JSONParserHelper.TryParseField(deploymentJson, "id", ref deploymentId, ref deploymentHasError, ref deploymentErrorMessage);
					if (!deploymentHasError)
					{
						LevelProgressDeploymentData deployment = new LevelProgressDeploymentData
						{
							index = deploymentIndex,
							id = deploymentId,
							x = posX,
							z = posZ
						};
						GameData.Player.LastLevelDeployments.Add(deployment);
						continue;
					}
					Debug.LogError(string.Format("Failed to parse last level setup: {0}", deploymentErrorMessage));
					GameData.Player.LastLevelDeployments.Clear();
					break;
				}
			}
		}
		if (dataObject.HasField("uiTestFlags"))
		{
			JSONObject flagList = dataObject.GetField("uiTestFlags");
			// ParseFlags returns null for a null or non-array value, and then the previous
			// UITestFlags stay.
			string[] uiTestFlags = PlayerDataParser_UIFlags.ParseFlags(flagList);
			if (uiTestFlags != null)
			{
				GameData.Player.UITestFlags = uiTestFlags;
			}
		}
		if (dataObject.HasField("localizationOverrides"))
		{
			// The overrides object is replaced whenever the field is present, so entries absent
			// from this payload are dropped.
			GameData.Player.LocalizationOverrides = new PlayerData_LocalizationOverrides();
			JSONObject localizationOverridesField = dataObject.GetField("localizationOverrides");
			if (localizationOverridesField.IsArray && !localizationOverridesField.IsNull)
			{
				foreach (JSONObject localizationOverrideJson in localizationOverridesField.list)
				{
					PlayerDataParser_LocalizationOverride.ParseEntry(localizationOverrideJson, GameData.Player.LocalizationOverrides);
				}
			}
		}
		// This runs on every Parse, even when the payload had no localizationOverrides. Overrides
		// kept from earlier payloads are therefore applied again, id by id, for the current
		// GameData.Language.LanguageName.
		if (GameData.Player.LocalizationOverrides.HasLocalizationOverrideData)
		{
			Dictionary<int, string> pairs = new Dictionary<int, string>();
			if (GameData.Player.LocalizationOverrides.TryGetOverrides(GameData.Language.LanguageName, out pairs))
			{
				foreach (KeyValuePair<int, string> overridePair in pairs)
				{
					GameData.Language.OverrideText(overridePair.Key, overridePair.Value);
				}
			}
		}
		// One notification carries every section bit gathered above.
		if (playerDataTypeFlags != 0)
		{
			GameData.Player.PlayerDataChanged(playerDataTypeFlags);
		}
	}
}
