/*
 * Holds per-grade level scaling values and parses them from the "scalingByGrade" array of a
 * "levelScaling" entry. Entries are keyed by grade, and a later entry for the same grade replaces
 * an earlier one. An entry with any missing field is skipped, while errors from every entry still
 * reach the single log at the end.
 */
using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;

/// <summary>
/// The defaults apply only to objects built directly. AddGrade overwrites all four values.
/// </summary>
public class LevelScalingGradeData
{
    public int Grade;
    public float MinLevelScale = 1.6f;
    public float MaxLevelScale = 3.0f;
    public int MaxLevel = 20;
}

public class LevelScalingData
{
	/// <summary>
	/// Public so the parser can clear it before reloading.
	/// </summary>
	public Dictionary<int, LevelScalingGradeData> _grades = new Dictionary<int, LevelScalingGradeData>();

	/// <summary>
	/// Uses the dictionary indexer, so an unknown grade throws KeyNotFoundException instead of
	/// returning a default.
	/// </summary>
	public LevelScalingGradeData GetScalingForGrade(int grade)
	{
		return _grades[grade];
	}

    /// <summary>
    /// Replaces any existing entry for the same grade, so the last call wins.
    /// </summary>
    public void AddGrade(int grade, float minLevelScale, float maxLevelScale, int maxLevel)
    {
        LevelScalingGradeData scaling = new LevelScalingGradeData();
        scaling.Grade = grade;
        scaling.MinLevelScale = minLevelScale;
        scaling.MaxLevelScale = maxLevelScale;
        scaling.MaxLevel = maxLevel;
		if (!_grades.ContainsKey(grade))
		{ 
			_grades.Add(grade, scaling);
		}
		else
		{
			_grades[grade] = scaling;
		}
    }
}

public class LevelScalingDataholder : ContentDataHolder<LevelScalingData>
{
	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "levelScaling";
	}

	protected override void ParseData(LevelScalingData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = $"JSON Parsing error {DataTypeIdentifier} : ";

        JSONObject byGrade = new JSONObject();
        // Old grades are cleared only when "scalingByGrade" is found and is an array; otherwise
        // the previous table stays.
        if (JSONParserHelper.TryGetChildObject(jsonObject, "scalingByGrade", ref byGrade, ref parsingError, ref errorMessage) && byGrade.IsArray)
        {
			//Reset original data!
			data._grades.Clear();

            foreach (var entry in byGrade.list)
            {
                // All four values start at zero, but they are only used when every field parsed.
                int grade = 0;
                float minLevelScale = 0f;
                float maxLevelScale = 0f;
                int maxLevel = 0;
                // The earlier error state is kept aside so each entry can be judged on its own.
                bool earlierError = parsingError;
                parsingError = false;
                JSONParserHelper.TryParseField(entry, "grade", ref grade, ref parsingError, ref errorMessage);
                JSONParserHelper.TryParseField(entry, "minLevelScale", ref minLevelScale, ref parsingError, ref errorMessage);
                JSONParserHelper.TryParseField(entry, "maxLevelScale", ref maxLevelScale, ref parsingError, ref errorMessage);
                JSONParserHelper.TryParseField(entry, "maxLevel", ref maxLevel, ref parsingError, ref errorMessage);

                // parsingError is reset per entry, so only entries with a missing field are skipped.
                if (parsingError == false)
                {
                    data.AddGrade(grade, minLevelScale, maxLevelScale, maxLevel);
                }
                // Restores earlier errors so the final log still fires. For example, if entry 1
                // failed and entry 2 parsed cleanly, entry 2 is added but the log still runs.
                parsingError |= earlierError;
            }
        }

		if (parsingError)
		{
			Debug.LogError(errorMessage);
		}
	}
}
