/*
 * Reads an "entities" entry into an EntityData: identity strings, the star count from "initGrade",
 * role, icon key, faction, base stats and up to four skill keys by slot. The static Parse does the
 * work so it can be called with any identifier for the error message. Field order matters: the key
 * must be read before the icon fallback uses it.
 */
using System.Collections.Generic;
using Prilalio.Json;
using Simulation;

public class EntityData
{
    public string Key;
    public string Name;
    public string ElementKey;

    public string IconKey;
    public Faction Faction;
    public string RoleKey;
    public int NatStars;

    /// <summary>
    /// Only filled when a "stats" child is found. Stat names become enum keys.
    /// </summary>
    public Dictionary<Stat, int> BaseStats = new Dictionary<Stat, int>();
    /// <summary>
    /// Fixed at four slots, and the slot index from JSON is checked against this length.
    /// </summary>
    public string[] Skill = new string[4];
}

public class EntityDataholder : ContentDataHolder<EntityData>
{
	protected override void SetDataTypeIdentifier(out string dataTypeIdentifier)
	{
		dataTypeIdentifier = "entities";
	}

	protected override void ParseData(EntityData data, JSONObject jsonObject)
	{
		Parse(data, jsonObject, DataTypeIdentifier);
	}

    /// <summary>
    /// Errors from skill entries still add to the message but do not set the entity-wide flag, so a
    /// bad skill alone does not trigger the log.
    /// </summary>
    public static void Parse(EntityData data, JSONObject jsonObject, string dataTypeId)
    {
		bool parsingError = false;
		string errorMessage = $"JSON Parsing error {dataTypeId} : ";
		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);
		JSONParserHelper.TryParseField(jsonObject, "name", ref data.Name, ref parsingError, ref errorMessage);
		JSONParserHelper.TryParseField(jsonObject, "element", ref data.ElementKey, ref parsingError, ref errorMessage);
		
		JSONParserHelper.TryParseField(jsonObject, "initGrade", ref data.NatStars, ref parsingError, ref errorMessage);

		JSONParserHelper.TryParseField(jsonObject, "role", ref data.RoleKey, ref parsingError, ref errorMessage);
		if (jsonObject.HasField("iconKey"))
		{
			JSONParserHelper.TryParseField(jsonObject, "iconKey", ref data.IconKey, ref parsingError, ref errorMessage);
		}
		else
		{
			// Without "iconKey", the icon is derived from data.Key, which must already be parsed
			// above.
			data.IconKey = EntityVisualizationHelpers.GetIconKeyFromEntityKey(data.Key);
		}

		string factionString = string.Empty;
		// If "faction" is missing, the empty string is what gets converted.
		JSONParserHelper.TryParseField(jsonObject, "faction", ref factionString, ref parsingError, ref errorMessage);
		data.Faction = EnumHelpers.GetFactionFromString(factionString);

		JSONObject statsObject = new JSONObject();
		if (JSONParserHelper.TryGetChildObject(jsonObject, "stats", ref statsObject, ref parsingError, ref errorMessage))
		{
			// Old stats are cleared only when "stats" exists. Otherwise the previous BaseStats are
			// kept.
			data.BaseStats.Clear();
			Dictionary<string, int> statsMap = new Dictionary<string, int>();
			JSONParserHelper.TryGetDictionary(statsObject, statsMap, "base", ref parsingError, ref errorMessage);
			foreach (var stat in statsMap)
			{
				data.BaseStats[EnumHelpers.GetStatFromString(stat.Key)] = stat.Value;
			}
		}

		JSONObject skillsObject = null;
		if (JSONParserHelper.TryGetChildObject(jsonObject, "skills", ref skillsObject, ref parsingError, ref errorMessage))
        {
			//New vars for skills child parse
			for (int skillArrayIndex = 0; skillArrayIndex < data.Skill.Length; skillArrayIndex++)
			{
				// All four slots are reset to empty before filling, so slots the JSON does not
				// name end up empty rather than stale.
				data.Skill[skillArrayIndex] = string.Empty;
			}

			if (skillsObject.IsArray)
			{
				foreach (var skill in skillsObject.list)
				{
					int skillSlot = 0;
					string skillKey = string.Empty;
					bool canAdd = true;
					// A per-skill flag lets a bad skill be skipped without marking the whole
					// entity as failed.
					bool parseLocalError = false;

					JSONParserHelper.TryParseField(skill, "slot", ref skillSlot, ref parseLocalError, ref errorMessage);
					canAdd &= !parseLocalError;
					JSONParserHelper.TryParseField(skill, "key", ref skillKey, ref parseLocalError, ref errorMessage);
					canAdd &= !parseLocalError;
					// Slots outside 0 to 3 are skipped: slot 4 is ignored. If two skills share a
					// slot, the later one wins.
					canAdd &= skillSlot >= 0 && skillSlot < data.Skill.Length;

					if (canAdd)
					{
						data.Skill[skillSlot] = skillKey;
					}
				}
			}
		}

		if (parsingError)
		{
			UnityEngine.Debug.LogError(errorMessage);
		}
	}
}
