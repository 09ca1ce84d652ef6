using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;

/// <summary>
/// Applies a server payload to GameData.Player; only fields present in the payload are touched.
/// </summary>
public class PlayerDataParser
{
	/// <summary>
	/// A null payload changes nothing and sends no notification.
	/// </summary>
	public static void Parse(JSONObject dataObject)
	{
		if (dataObject == null)
		{
			return;
		}
		string errorMessage = string.Empty;
		// One hasError is shared by the account fields, so a failure on playerId also keeps later
		// account fields from being applied.
		bool hasError = false;
		PlayerData.DataTypeFlag playerDataTypeFlags = (PlayerData.DataTypeFlag)0u;
		PlayerData_Account accountData = GameData.Player.GetAccountData();
		if (dataObject.HasField("playerId"))
		{
			string stringVal = string.Empty;
			JSONParserHelper.TryParseField(dataObject, "playerId", ref stringVal, ref hasError, ref errorMessage);
			if (!hasError)
			{
				accountData.UID = stringVal;
			}
		}
		if (dataObject.HasField("displayName"))
		{
			string stringVal2 = string.Empty;
			JSONParserHelper.TryParseField(dataObject, "displayName", ref stringVal2, ref hasError, ref errorMessage);
			if (!hasError)
			{
				accountData.DisplayName = stringVal2;
			}
		}
		if (dataObject.HasField("lastLoginTimestamp"))
		{
			string stringVal3 = string.Empty;
			JSONParserHelper.TryParseField(dataObject, "lastLoginTimestamp", ref stringVal3, ref hasError, ref errorMessage);
			if (!hasError)
			{
				long result = 0L;
				// The timestamp arrives as a string and is converted here; on failure the previous
				// value is kept.
				if (long.TryParse(stringVal3, out result))
				{
					accountData.LastLoginTimestamp = result;
				}
				else
				{
					Debug.LogError("Failed to parse login timestamp, all timers in the game will be... not good!");
				}
			}
		}
		if (dataObject.HasField("resources"))
		{
			JSONObject field = dataObject.GetField("resources");
			// Resource is flagged once the array is seen, even if it was empty.
			if (field.IsArray && !field.IsNull)
			{
				foreach (JSONObject item in field.list)
				{
					PlayerData_Resource pData = new PlayerData_Resource();
					PlayerDataParser_Resource.ParseResource(item, pData);
					GameData.Player.AddResource(pData.Key, pData);
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.Resource;
			}
		}
		if (dataObject.HasField("entities"))
		{
			JSONObject field2 = dataObject.GetField("entities");
			if (field2.IsArray && !field2.IsNull)
			{
				foreach (JSONObject item2 in field2.list)
				{
					string value = null;
					if (JSONParserHelper.TryParseField(item2, "id", ref value))
					{
						PlayerData_Entity playerData_Entity = GameData.Player.GetEntityData(value);
						// Unknown ids get a new record; known ones are updated in place.
						if (playerData_Entity == null)
						{
							playerData_Entity = new PlayerData_Entity();
							GameData.Player.AddEntity(value, playerData_Entity);
						}
						PlayerDataParser_Entity.ParseEntity(item2, playerData_Entity);
						// Consumed entities are parsed first and then dropped from the player's
						// set.
						if (playerData_Entity.Consumed)
						{
							GameData.Player.RemoveEntity(value);
						}
					}
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.Entity;
			}
		}
		// Key of the level in progress when the server sends it as a plain string; matched against
		// levelProgression below.
		string value2 = string.Empty;
		if (dataObject.HasField("levelInProgress"))
		{
			JSONObject field3 = dataObject.GetField("levelInProgress");
			if (!field3.IsNull)
			{
				if (field3.IsString)
				{
					value2 = field3.str;
				}
				// An object here is parsed straight into the current level progress.
				if (field3.IsObject)
				{
					PlayerDataParser_LevelProgress.ParseProgress(field3, GameData.Player.CurrentLevelProgress);
				}
			}
		}
		if (dataObject.HasField("levelProgression"))
		{
			JSONObject field4 = dataObject.GetField("levelProgression");
			if (field4.IsArray && !field4.IsNull)
			{
				foreach (JSONObject item3 in field4.list)
				{
					PlayerData_LevelProgress playerData_LevelProgress = new PlayerData_LevelProgress();
					PlayerDataParser_LevelProgress.ParseProgress(item3, playerData_LevelProgress);
					GameData.Player.AddLevelProgress(playerData_LevelProgress);
					// Must run after levelInProgress is read, since the match uses its key; a
					// matching entry also fills the current progress.
					if (playerData_LevelProgress.Key.Equals(value2))
					{
						PlayerDataParser_LevelProgress.ParseProgress(item3, GameData.Player.CurrentLevelProgress);
					}
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.ProgressLevel;
			}
		}
		if (dataObject.HasField("worldProgression"))
		{
			JSONObject field5 = dataObject.GetField("worldProgression");
			if (field5.IsArray && !field5.IsNull)
			{
				foreach (JSONObject item4 in field5.list)
				{
					PlayerData_WorldProgress playerData_WorldProgress = new PlayerData_WorldProgress();
					PlayerDataParser_WorldProgress.ParseProgress(item4, playerData_WorldProgress);
					GameData.Player.AddWorldProgress(playerData_WorldProgress);
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.ProgressWorld;
			}
		}
		if (dataObject.HasField("tutorialProgression"))
		{
			JSONObject field6 = dataObject.GetField("tutorialProgression");
			if (field6.IsArray && !field6.IsNull)
			{
				foreach (JSONObject item5 in field6.list)
				{
					string stringVal4 = string.Empty;
					// Shares hasError with the fields above, so an earlier failure is not cleared
					// here.
					JSONParserHelper.TryParseField(item5, "Key", ref stringVal4, ref hasError, ref errorMessage);
					PlayerData_TutorialProgress playerData_TutorialProgress = GameData.Player.GetTutorialProgress(stringVal4);
					if (playerData_TutorialProgress == null)
					{
						playerData_TutorialProgress = new PlayerData_TutorialProgress();
						playerData_TutorialProgress.Key = stringVal4;
						GameData.Player.AddTutorialProgress(playerData_TutorialProgress);
					}
					// Always true after the block above.
					if (playerData_TutorialProgress != null)
					{
						JSONParserHelper.TryParseField(item5, "Step", ref playerData_TutorialProgress._value, ref hasError, ref errorMessage);
					}
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.Tutorial;
			}
		}
		if (dataObject.HasField("campaignProgression"))
		{
			JSONObject field7 = dataObject.GetField("campaignProgression");
			if (field7.IsArray && !field7.IsNull)
			{
				foreach (JSONObject item6 in field7.list)
				{
					PlayerData_CampaignProgress pData = new PlayerData_CampaignProgress();
					PlayerDataParser_CampaignProgress.ParseProgress(item6, pData);
					GameData.Player.AddCampaignProgress(pData);
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.ProgressCampaign;
			}
		}
		if (dataObject.HasField("scrolls"))
		{
			JSONObject field8 = dataObject.GetField("scrolls");
			if (field8.IsArray && !field8.IsNull)
			{
				foreach (JSONObject item7 in field8.list)
				{
					PlayerData_Scroll pData = new PlayerData_Scroll();
					PlayerDataParser_Scroll.ParseScroll(item7, pData);
					GameData.Player.AddScroll(pData.Id, pData);
				}
				playerDataTypeFlags |= PlayerData.DataTypeFlag.Scroll;
			}
		}
		if (dataObject.HasField("lastLevelSetup"))
		{
			// A present field always resets the setup, even if the value is not an array.
			GameData.Player.LastLevelSetup = new string[0];
			JSONObject field9 = dataObject.GetField("lastLevelSetup");
			if (field9.IsArray && !field9.IsNull)
			{
				// Sized by entry count, so each index must fall in 0..count-1; e.g. 3 entries need
				// indices 0, 1 and 2.
				GameData.Player.LastLevelSetup = new string[field9.Count];
				foreach (JSONObject item8 in field9.list)
				{
					string errorMessage2 = string.Empty;
					bool hasError2 = false;
					int stringVal5 = -1;
					string stringVal6 = string.Empty;
					JSONParserHelper.TryParseField(item8, "index", ref stringVal5, ref hasError2, ref errorMessage2);
					JSONParserHelper.TryParseField(item8, "id", ref stringVal6, ref hasError2, ref errorMessage2);
					// One bad entry discards the whole setup rather than leaving it partly filled.
					if (!hasError2)
					{
						GameData.Player.LastLevelSetup[stringVal5] = stringVal6;
						continue;
					}
					Debug.LogError(string.Format("Failed to parse last level setup: {0}", errorMessage2));
					GameData.Player.LastLevelSetup = new string[0];
					break;
				}
			}
		}
		if (dataObject.HasField("lastLevelDeployment"))
		{
			// A present field clears previous deployments before reading new ones.
			GameData.Player.LastLevelDeployments.Clear();
			JSONObject field10 = dataObject.GetField("lastLevelDeployment");
			if (field10.IsArray && !field10.IsNull)
			{
				foreach (JSONObject item9 in field10.list)
				{
					string errorMessage3 = string.Empty;
					bool hasError3 = false;
					int num = -1;
					string text = string.Empty;
					int stringVal7 = -1;
					int stringVal8 = -1;
					JSONParserHelper.TryParseField(item9, "x", ref stringVal7, ref hasError3, ref errorMessage3);
					JSONParserHelper.TryParseField(item9, "z", ref stringVal8, ref hasError3, ref errorMessage3);
					JSONParserHelper.TryParseField(item9, "index", ref num, ref hasError3, ref errorMessage3);
					JSONParserHelper.TryParseField(item9, "id", ref text, ref hasError3, ref errorMessage3);
					if (!hasError3)
					{
						LevelProgressDeploymentData item = new LevelProgressDeploymentData
						{
							index = num,
							id = text,
							x = stringVal7,
							z = stringVal8
						};
						GameData.Player.LastLevelDeployments.Add(item);
						continue;
					}
					Debug.LogError(string.Format("Failed to parse last level setup: {0}", errorMessage3));
					// On a bad entry all deployments are discarded, including the ones already
					// added.
					GameData.Player.LastLevelDeployments.Clear();
					break;
				}
			}
		}
		if (dataObject.HasField("uiTestFlags"))
		{
			JSONObject flagList = dataObject.GetField("uiTestFlags");
			string[] array = PlayerDataParser_UIFlags.ParseFlags(flagList);
			// Null means the flags could not be read, and the previous flags are kept.
			if (array != null)
			{
				GameData.Player.UITestFlags = array;
			}
		}
		if (dataObject.HasField("localizationOverrides"))
		{
			// Replaced rather than merged, so overrides missing from this payload are dropped.
			GameData.Player.LocalizationOverrides = new PlayerData_LocalizationOverrides();
			JSONObject field11 = dataObject.GetField("localizationOverrides");
			if (field11.IsArray && !field11.IsNull)
			{
				foreach (JSONObject item10 in field11.list)
				{
					PlayerDataParser_LocalizationOverride.ParseEntry(item10, GameData.Player.LocalizationOverrides);
				}
			}
		}
		// Runs on every parse, so overrides already stored are applied again for the current
		// language.
		if (GameData.Player.LocalizationOverrides.HasLocalizationOverrideData)
		{
			Dictionary<int, string> pairs = new Dictionary<int, string>();
			if (GameData.Player.LocalizationOverrides.TryGetOverrides(GameData.Language.LanguageName, out pairs))
			{
				foreach (KeyValuePair<int, string> item11 in pairs)
				{
					GameData.Language.OverrideText(item11.Key, item11.Value);
				}
			}
		}
		// Listeners are notified once with all changed kinds combined; account fields, setups,
		// deployments, flags and overrides set no flag.
		if (playerDataTypeFlags != 0)
		{
			GameData.Player.PlayerDataChanged(playerDataTypeFlags);
		}
	}
}
