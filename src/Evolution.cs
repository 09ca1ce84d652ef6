/*
 * Loads per-grade costs from an "evolutionCosts" entry into a dictionary and answers cost lookups
 * by grade, with -1 meaning "no cost known".
 */
using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;

public class EvolutionData
{
    public string Key;
    public Dictionary<int, int> CostsPerGrade = new Dictionary<int, int>();

    /// <summary>
    /// Returns -1 for a grade with no entry. For example, with costs {1:100}, grade 2 gives -1.
    /// </summary>
    public int GetSCCostForGrade(int initialGrade)
    {
        if (CostsPerGrade.ContainsKey(initialGrade))
        {
            return CostsPerGrade[initialGrade];
        }
        else
        {
            return -1;
        }
    }
}

public class EvolutionDataholder : ContentDataHolder<EvolutionData>
{
	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "evolutionCosts";
	}

	protected override void ParseData(EvolutionData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = $"JSON Parsing error {DataTypeIdentifier} : ";

		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);

		if (jsonObject.HasField("costs"))
		{
			JSONObject field = jsonObject.GetField("costs");
			// Costs are cleared only when "costs" is an array, so a missing or malformed field
			// keeps earlier costs.
			if (field.IsNull == false && field.IsArray)
			{
				//Reset costs
				data.CostsPerGrade.Clear();
				foreach (var singleCostField in field.list)
				{
					// A missing "grade" or "cost" leaves -1 in place, so such an entry is stored
					// under grade -1 and/or with cost -1.
					int grade = -1;
					int cost = -1;
					JSONParserHelper.TryParseField(singleCostField, "grade", ref grade, ref parsingError, ref errorMessage);
					JSONParserHelper.TryParseField(singleCostField, "cost", ref cost, ref parsingError, ref errorMessage);
					// Dictionary.Add throws ArgumentException on a repeated grade, so each grade
					// may appear only once in the array.
					data.CostsPerGrade.Add(grade, cost);
				}
			}
		}

		if (parsingError)
		{
			Debug.LogError(errorMessage);
		}
	}
}
