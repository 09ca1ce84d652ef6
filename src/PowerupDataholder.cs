/*
 * Builds a PowerupData's two-level cost table from "powerupCosts" JSON, where each entry of the
 * costs array gives an active grade and an array of grade and cost pairs. Failures accumulate into
 * one message that is logged as an error at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Json;

public class PowerupDataholder : ContentDataHolder<PowerupData>
{
  protected override void SetDataTypeIdentifier(out string identifier)
  {
    identifier = "powerupCosts";
  }

  protected override void ParseData(PowerupData data, JSONObject jsonObject)
  {
    bool parsingError = false;
    string parsingErrorMessage = String.Format("JSON Parsing error {0} : ", this.DataTypeIdentifier);

    JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref parsingErrorMessage);

    if(jsonObject.HasField("costs"))
    {
      JSONObject costObj = jsonObject.GetField("costs");
      if(!costObj.IsNull && costObj.IsArray)
      {
        // Cleared only when a costs array is present, so parsing into a reused object replaces the
        // table instead of merging into it.
        data.costs.Clear();
        foreach(JSONObject costsFromActivegrade in costObj.list)
        {
          // Stays -1 if activeGrade cannot be parsed, so such an entry is stored under key -1.
          int activeGrade = -1;
          JSONObject costsPerGrade = new JSONObject();
          Dictionary<int, int> costList = new Dictionary<int, int>();

          JSONParserHelper.TryParseField(costsFromActivegrade, "activeGrade", ref activeGrade, ref parsingError, ref parsingErrorMessage);
          JSONParserHelper.TryGetChildObject(costsFromActivegrade, "costsPerGrade", ref costsPerGrade, ref parsingError, ref parsingErrorMessage);

          if(!costsPerGrade.IsNull && costsPerGrade.IsArray)
          {
            foreach(JSONObject rawGrade in costsPerGrade.list)
            {
              int grade = -1;
              int costAmount = -1;
              JSONParserHelper.TryParseField(rawGrade, "grade", ref grade, ref parsingError, ref parsingErrorMessage);
              JSONParserHelper.TryParseField(rawGrade, "cost", ref costAmount, ref parsingError, ref parsingErrorMessage);
              
              // Dictionary.Add throws on a repeated grade within the same active grade.
              costList.Add(grade,costAmount);
            }
          }

          // Likewise throws if two entries share an active grade.
          data.costs.Add(activeGrade, costList);
        }
      }
    }

    if (parsingError)
    {
      Debug.LogError(parsingErrorMessage);
    }
  }
}
