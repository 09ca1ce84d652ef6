/*
 * Describes a world and its ordered levels and fills it from "worlds" JSON. Each level entry is
 * parsed into a WorldDataLevelData, then the list is sorted through its CompareTo, so consumers
 * see levels by Index rather than in JSON order.
 */
using Prilalio.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldDataLevelData : IComparable
{
  public int Index;
  public string LevelKey;
  public int LaneNumber;
  public float PinRotation;
  
  public int CompareTo(object obj)
  {
    // Orders ascending by Index; the argument is cast to WorldDataLevelData before comparing.
    var levelData = (WorldDataLevelData)obj;
    return this.Index.CompareTo(levelData.Index);
  }
}

public class WorldData
{
  public string Key;
  public string Name;
  public string DropTableId;
  public List<WorldDataLevelData> Levels = new List<WorldDataLevelData>();
}

public class WorldDataholder : ContentDataHolder<WorldData>
{
  protected override void SetDataTypeIdentifier(out string identifier)
  {
    identifier = "worlds";
  }

  protected override void ParseData(WorldData data, JSONObject jsonObject)
  {
    bool parsingError = false;
    string parsingErrorMessage = String.Format("JSON Parsing error {0} : ", this.DataTypeIdentifier);

    JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "name", ref data.Name, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "dropTable", ref data.DropTableId, ref parsingError, ref parsingErrorMessage);

    if (jsonObject.HasField("levels"))
    {
      var levelsObj = jsonObject.GetField("levels");
      if(!levelsObj.IsNull && levelsObj.IsArray)
      {
        // Cleared only when a levels array exists, so a reparse replaces the list rather than
        // appending to it.
        data.Levels.Clear();
        foreach (var levelObj in levelsObj.list)
        {
          var levelData = new WorldDataLevelData();
          JSONParserHelper.TryParseField(levelObj, "index", ref levelData.Index, ref parsingError, ref parsingErrorMessage);
          JSONParserHelper.TryParseField(levelObj, "key", ref levelData.LevelKey, ref parsingError, ref parsingErrorMessage);
          JSONParserHelper.TryParseField(levelObj, "laneNumber", ref levelData.LaneNumber, ref parsingError, ref parsingErrorMessage);
          JSONParserHelper.TryParseField(levelObj, "pinRotation", ref levelData.PinRotation, ref parsingError, ref parsingErrorMessage);
          
          data.Levels.Add(levelData);
        }

        // Sorts by Index, e.g. indexes 3, 1, 2 in the JSON end up as 1, 2, 3; List.Sort is not
        // stable, so entries sharing an index may come out in any order.
        data.Levels.Sort();
      }
    }

    if (parsingError)
    {
      Debug.LogError(parsingErrorMessage);
    }
  }
}
