/*
 * Maps one "stats" JSON object to a StatData, deriving its Stat enum from the key and reading the
 * name and description as numeric ids.
 */
using Prilalio.Json;
using Simulation;
using System;
using UnityEngine;

public class StatData
{
  public string Key;
  public string IconKey;
  public int NameId;
  public int DescId;
  public int OrderIndex;
  public Stat StatEnum;
}

public class StatDataHolder : ContentDataHolder<StatData>
{
  protected override void ParseData(StatData data, JSONObject jsonObject)
  {
    bool parsingError = false;
    string parsingErrorMessage = String.Format("JSON Parsing error {0} : ", this.DataTypeIdentifier);

    JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref parsingErrorMessage);
    // Must follow the key parse, since the enum is derived from the freshly read key string.
    data.StatEnum = EnumHelpers.GetStatFromString(data.Key);
    JSONParserHelper.TryParseField(jsonObject, "iconKey", ref data.IconKey, ref parsingError, ref parsingErrorMessage);
    // name and desc hold numeric text ids rather than strings, so they parse into int fields.
    JSONParserHelper.TryParseField(jsonObject, "name", ref data.NameId, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "desc", ref data.DescId, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "orderIndex", ref data.OrderIndex, ref parsingError, ref parsingErrorMessage);

    if (parsingError)
    {
      Debug.LogError(parsingErrorMessage);
    }
  }

  protected override void SetDataTypeIdentifier(out string identifier)
  {
    identifier = "stats";
  }
}
