/*
 * Describes a summon scroll and fills it from "scrolls" JSON: a grade range, a per-resource
 * opening cost table and a list of exceptional grades. Costs and grades are read from arrays;
 * field failures are collected into one logged error.
 */
using Prilalio.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScrollData
{
  public string Key;
  public string Name;
  public int MinGrade;
  public int MaxGrade;
  public int[] ExceptionalGrades;
  public Dictionary<string, int> ResourceCosts = new Dictionary<string, int>();

  public bool IsGradeExceptional(int grade)
  {
    // Linear scan over the exceptional grades that returns true on the first match.
    for(int i = 0; i < this.ExceptionalGrades.Length; i++)
    {
      if(this.ExceptionalGrades[i] == grade)
      {
        return true;
      }
    }
    return false;
  }

  public int SummonCost 
  {
    get 
    {
      // Returns 0 when the scroll has no soft-currency cost entry.
      if(ResourceCosts.ContainsKey(ResourceData.RESOURCE_TYPE_SOFT_CURRENCY))
      {
        return ResourceCosts[ResourceData.RESOURCE_TYPE_SOFT_CURRENCY];
      }
      return 0;
    }
  }
}

public class ScrollDataholder : ContentDataHolder<ScrollData>
{
  protected override void SetDataTypeIdentifier(out string identifier)
  {
    identifier = "scrolls";
  }

  protected override void ParseData(ScrollData data, JSONObject jsonObject)
  {
    bool parsingError = false;
    string parsingErrorMessage = String.Format("JSON Parsing error {0} : ", this.DataTypeIdentifier);

    JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "name", ref data.Name, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "minGrade", ref data.MinGrade, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "maxGrade", ref data.MaxGrade, ref parsingError, ref parsingErrorMessage);

    if(jsonObject.HasField("openingCosts"))
    {
      JSONObject openingCostsObj = jsonObject.GetField("openingCosts");

      if(!openingCostsObj.IsNull && openingCostsObj.IsArray)
      {
        // Cleared only when an openingCosts array exists, so a reparse replaces the table rather
        // than merging.
        data.ResourceCosts.Clear();
        foreach(var openingCost in openingCostsObj.list)
        {
          string resourceType = string.Empty;
          int resourceAmount = 0;
          JSONParserHelper.TryParseField(openingCost, "resourceType", ref resourceType, ref parsingError, ref parsingErrorMessage);
          JSONParserHelper.TryParseField(openingCost, "amount", ref resourceAmount, ref parsingError, ref parsingErrorMessage);

          // Entries are keyed by resource type; when a type repeats, the later amount replaces the
          // earlier, e.g. MANA 100 then MANA 150 leaves 150.
          if (!data.ResourceCosts.ContainsKey(resourceType))
          {
            data.ResourceCosts.Add(resourceType, resourceAmount);
          }
          else
          {
            data.ResourceCosts[resourceType] = resourceAmount;
          }
        }
      }
    }

    if (jsonObject.HasField("exceptionalGrades"))
    {
      JSONObject exceptionalGradesObj = jsonObject.GetField("exceptionalGrades");
      if (!exceptionalGradesObj.IsNull && exceptionalGradesObj.IsArray)
      {
        // Replaced as a whole when present; entries are read directly as numbers without the
        // helper, so bad entries add nothing to the error message.
        data.ExceptionalGrades = new int[exceptionalGradesObj.Count];

        for (int i = 0; i < exceptionalGradesObj.Count; i++)
        {
          // The cast truncates the JSON number toward zero, e.g. 2.9 becomes 2.
          data.ExceptionalGrades[i] = (int) exceptionalGradesObj[i].n;
        }
      }
    }
    
    if (parsingError)
    {
      Debug.LogError(parsingErrorMessage);
    }
  }
}
