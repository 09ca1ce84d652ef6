/*
 * Parses an "entityConversion" entry into an EntityConversionData whose Experience table maps a
 * grade to its min/max values. Entries are keyed by the parsed grade, and errors are logged
 * together once.
 */
using System.Collections.Generic;
using Prilalio.Json;

public class EntityConversionExperience
{
    public int Grade;
    public int Min;
    public int Max;
}

public class EntityConversionData
{
    public string Key;
    /// <summary>
    /// Keyed by the same value as each entry's Grade field.
    /// </summary>
    public Dictionary<int, EntityConversionExperience> Experience = new Dictionary<int, EntityConversionExperience>();
}

public class EntityConversionDataholder : ContentDataHolder<EntityConversionData>
{
	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "entityConversion";
	}

	protected override void ParseData(EntityConversionData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = $"JSON Parsing error {DataTypeIdentifier} : ";

		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);

		if (jsonObject.HasField("experience"))
		{
			// Cleared only when "experience" is present, so an absent field keeps earlier entries,
			// while a null or non-array value leaves the table empty.
			data.Experience.Clear();
			JSONObject expField = jsonObject.GetField("experience");
			if (expField.IsNull == false && expField.IsArray)
			{
				foreach (var exp in expField.list)
				{
					// If "grade" is missing, Grade keeps its default of 0, so the entry is stored
					// under key 0.
					EntityConversionExperience dataExp = new EntityConversionExperience();
					JSONParserHelper.TryParseField(exp, "grade", ref dataExp.Grade, ref parsingError, ref errorMessage);
					JSONParserHelper.TryParseField(exp, "min", ref dataExp.Min, ref parsingError, ref errorMessage);
					JSONParserHelper.TryParseField(exp, "max", ref dataExp.Max, ref parsingError, ref errorMessage);
					// With duplicate grades, the later entry replaces the earlier one. For
					// example, two grade-3 entries leave only the second.
					if (!data.Experience.ContainsKey(dataExp.Grade))
					{
						data.Experience.Add(dataExp.Grade, dataExp);
					}
					else
					{
						data.Experience[dataExp.Grade] = dataExp;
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
