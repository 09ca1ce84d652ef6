/*
 * Defines the shape of a resource and fills it from "resources" JSON, reading six scalar fields
 * and logging one combined error if any of them failed.
 */
using System;
using UnityEngine;
using Prilalio.Json;

public class ResourceData
{
  /// <summary>
  /// Content keys for specific resources; ScrollData.SummonCost reads the soft-currency entry from
  /// a scroll's cost table by this key.
  /// </summary>
  public const string RESOURCE_TYPE_SOFT_CURRENCY = "MANA";
  public const string RESOURCE_TYPE_HARD_CURRENCY = "CRYSTALS";
  public const string RESOURCE_TYPE_ENERGY = "ENERGY_PVE";

  public string Key;
  public string Name;
  public bool Regen;
  public int BaseRegenAmount;
  public int BaseRegenFrequency;
  public int BaseMaxAmount;
}

public class ResourceDataholder : ContentDataHolder<ResourceData>
{
  protected override void SetDataTypeIdentifier(out string identifier)
  {
    identifier = "resources";
  }

  protected override void ParseData(ResourceData data, JSONObject jsonObject)
  {
    bool parsingError = false;
    // Starts with the type prefix; the helper appends to it on each failure, and the whole text is
    // logged once at the end.
    string parsingErrorMessage = String.Format("JSON Parsing error {0} : ", this.DataTypeIdentifier);

    JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "name", ref data.Name, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "regen", ref data.Regen, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "baseRegenAmount", ref data.BaseRegenAmount, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "baseRegenFrequency", ref data.BaseRegenFrequency, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "baseMaxAmount", ref data.BaseMaxAmount, ref parsingError, ref parsingErrorMessage);
    
    if (parsingError)
    {
      Debug.LogError(parsingErrorMessage);
    }
  }
}
