/*
 * Fills an experience table for one grade from "experienceTable" JSON, mapping each level to its
 * xp and logging one combined error if anything failed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Json;

public class XpTableData
{
  public string Key;
  public int Grade;
  public Dictionary<int, int> Xp = new Dictionary<int, int>();
}

public class XpTableDataHolder : ContentDataHolder<XpTableData>
{
  protected override void SetDataTypeIdentifier(out string identifier)
  {
    identifier = "experienceTable";
  }

  protected override void ParseData(XpTableData data, JSONObject jsonObject)
  {
    bool parsingError = false;
    string parsingErrorMessage = String.Format("JSON Parsing error {0} : ", this.DataTypeIdentifier);

    JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "grade", ref data.Grade, ref parsingError, ref parsingErrorMessage);

    JSONObject xpObj = new JSONObject();
    if (JSONParserHelper.TryGetChildObject(jsonObject, "xp", ref xpObj, ref parsingError, ref parsingErrorMessage))
    {
      if (xpObj.IsArray)
      {
        data.Xp.Clear();
        foreach (JSONObject xpEntryObj in xpObj.list)
        {
          int level = 0;
          int xp = 0;
          JSONParserHelper.TryParseField(xpEntryObj, "level", ref level, ref parsingError, ref parsingErrorMessage);
          JSONParserHelper.TryParseField(xpEntryObj, "xp", ref xp, ref parsingError, ref parsingErrorMessage);

          // The flag is shared with all earlier reads and never reset, so after the first failure,
          // even in key or grade, no further entries are stored.
          if (!parsingError)
          {
            // A repeated level keeps the later value, e.g. level 5 with 100 then 120 stores 120.
            if (!data.Xp.ContainsKey(level))
            {
              data.Xp.Add(level, xp);
            }
            else
            {
              data.Xp[level] = xp;
            }
          }

        }
      }
    }

    if (parsingError)
    {
      Debug.LogError(parsingErrorMessage);
    }
  }
}
