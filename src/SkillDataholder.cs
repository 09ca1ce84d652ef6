/*
 * Turns one "skills" JSON object into a SkillData tree of effects, components and damage
 * multipliers. Fields feed three separate error channels: required fields set the main flag and
 * end in an error log, the icon key ends in a warning, and the target type collects into a channel
 * that is never logged. Enum strings are converted as they are read, and the converted type of an
 * effect or component decides which further fields are read.
 */
using Simulation;
using System;
using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;

public class SkillData
{
  public string Key;
  public string Name;
  public string Description;
  public string IconKey;
  public int Cooldown;
  public int ManaCost;
  public int MaxLevel;
  public SkillType SkillType;
  public SkillEffectTeam TargetTeam;
  public SkillTargetType TargetType;

  /// <summary>
  /// Filled only for ground-targeted skills, from the four-element targetSize array.
  /// </summary>
  public int TargetMinX;
  public int TargetMaxX;
  public int TargetMinZ;
  public int TargetMaxZ;

  public List<SkillEffectData> Effects = new List<SkillEffectData>();
}

public class SkillEffectData
{
  /// <summary>
  /// Kept as raw strings; the parser converts them only to decide which other fields to read.
  /// </summary>
  public string TargetTeamKey;
  public string TargetTypeKey;
  public int Hits;
  public int MinRange;
  public int MaxRange;
  public List<SkillComponentData> Components = new List<SkillComponentData>();
}

public class SkillComponentData
{
  public string SkillComponentTypeKey;
  public bool IsBuff;
  public string SkillComponentBuffTypeKey;
  public int ActivationRate;
  public int Duration;

  public List<SkillComponentDamageMultiplierData> DamageMultipliers = new List<SkillComponentDamageMultiplierData>();
}

public class SkillComponentDamageMultiplierData
{
  public string Stat;
  public int Multiplier;
}

public class SkillDataholder : ContentDataHolder<SkillData>
{

  protected override void SetDataTypeIdentifier(out string identifier)
  {
    identifier = "skills";
  }

  protected override void ParseData(SkillData data, JSONObject jsonObject)
  {
    bool parsingError = false;
    string parsingErrorMessage = String.Format("JSON Parsing error {0} : ", this.DataTypeIdentifier);

    bool nonCriticalParsingError = false;
    string nonCriticalParsingErrorMessage = String.Format("JSON Parsing error {0} : ", this.DataTypeIdentifier);

    bool ignoreErrorableFieldsError = false;
    string ignoreErrorableFieldsErrorMessage = String.Format("JSON Parsing error {0} : ", this.DataTypeIdentifier);

    JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref parsingErrorMessage);
    // Appends the skill key once it is known, so every later failure in this message names the
    // skill; the key must therefore be parsed first.
    parsingErrorMessage = String.Format("{0} (Skill: {1})", parsingErrorMessage, data.Key);

    JSONParserHelper.TryParseField(jsonObject, "name", ref data.Name, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "description", ref data.Description, ref parsingError, ref parsingErrorMessage);

    JSONParserHelper.TryParseField(jsonObject, "cooldown", ref data.Cooldown, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "manaCost", ref data.ManaCost, ref parsingError, ref parsingErrorMessage);

    string skillType = string.Empty;
    JSONParserHelper.TryParseField(jsonObject, "skillType", ref skillType, ref parsingError, ref parsingErrorMessage);
    // The string is converted even if the field failed to parse.
    data.SkillType = EnumHelpers.GetSkillTypeFromString(skillType);

    string skillTargetTeam = string.Empty;
    JSONParserHelper.TryParseField(jsonObject, "targetTeam", ref skillTargetTeam, ref parsingError, ref parsingErrorMessage);
    data.TargetTeam = EnumHelpers.GetSkillTargetTeamFromString(skillTargetTeam);
    // An unknown or missing team is not treated as an error: it logs a warning and falls back to
    // Any.
    if(data.TargetTeam == SkillEffectTeam.Unknown)
    {
      Debug.LogWarning(String.Format("Missing targetTeam on skill with key: {0}, defaulting to ANY", data.Key));
      data.TargetTeam = SkillEffectTeam.Any;
    }

    string skillTargetType = string.Empty;
    // Parsed into the ignored channel, so a missing targetType stays silent and, if unrecognised,
    // defaults to Entity below.
    JSONParserHelper.TryParseField(jsonObject, "targetType", ref skillTargetType, ref ignoreErrorableFieldsError, ref ignoreErrorableFieldsErrorMessage);
    data.TargetType = EnumHelpers.GetSkillTargetTypeFromString(skillTargetType);
    if(data.TargetType == SkillTargetType.Unknown)
    {
      data.TargetType = SkillTargetType.Entity;
    }

    // Ground targets need targetSize as an array read in the order minX, maxX, minZ, maxZ, e.g.
    // [-1, 1, 0, 2] gives X from -1 to 1 and Z from 0 to 2; each value is truncated to int.
    if(data.TargetType == SkillTargetType.Ground)
    {
      bool targetSizeValid = false;
      JSONObject targetSize = new JSONObject();
      if (JSONParserHelper.TryGetChildObject(jsonObject, "targetSize", ref targetSize, ref parsingError, ref parsingErrorMessage))
      {
        if (targetSize.IsArray)
        {
          data.TargetMinX = (int)targetSize.list[0].n;
          data.TargetMaxX = (int)targetSize.list[1].n;
          data.TargetMinZ = (int)targetSize.list[2].n;
          data.TargetMaxZ = (int)targetSize.list[3].n;

          targetSizeValid = true;
        }
      }

      // A missing or non-array targetSize is a critical error.
      if (!targetSizeValid)
      {
        parsingErrorMessage += " Target size is required for ground targeted skills!";
        parsingError = true;
      }
    }

    // A missing icon is only a warning.
    JSONParserHelper.TryParseField(jsonObject, "iconKey", ref data.IconKey, ref nonCriticalParsingError, ref nonCriticalParsingErrorMessage);

    JSONObject effectsObj = new JSONObject();
    if (JSONParserHelper.TryGetChildObject(jsonObject, "effects", ref effectsObj, ref parsingError, ref parsingErrorMessage))
    {
      if (effectsObj.IsArray)
      {
        // The effects list is replaced only when an effects array exists.
        data.Effects.Clear();
        foreach (JSONObject effectObj in effectsObj.list)
        {
          SkillEffectData skillEffectData = new SkillEffectData();

          JSONParserHelper.TryParseField(effectObj, "hits", ref skillEffectData.Hits, ref parsingError, ref parsingErrorMessage);

          JSONParserHelper.TryParseField(effectObj, "effectTargetType", ref skillEffectData.TargetTypeKey, ref parsingError, ref parsingErrorMessage);
          SkillEffectTarget effectTargetType = EnumHelpers.GetSkillEffectTargetFromString(skillEffectData.TargetTypeKey);

          // Effect targets that do not use a team get the string form of Any instead of reading
          // effectTargetTeam, so the team key is always set.
          if (SkillHelpers.EffectTargetTypeUsesTargetTeam(effectTargetType))
          {
            JSONParserHelper.TryParseField(effectObj, "effectTargetTeam", ref skillEffectData.TargetTeamKey, ref parsingError, ref parsingErrorMessage);
          }
          else
          {
            skillEffectData.TargetTeamKey = EnumHelpers.GetSkillTargetTeamStringFromEnum(SkillEffectTeam.Any);
          }

          JSONObject componentsObj = new JSONObject();
          if (JSONParserHelper.TryGetChildObject(effectObj, "components", ref componentsObj, ref parsingError, ref parsingErrorMessage))
          {
            if (componentsObj.IsArray)
            {
              foreach (JSONObject componentObj in componentsObj.list)
              {
                SkillComponentData componentData = new SkillComponentData();
                JSONParserHelper.TryParseField(componentObj, "type", ref componentData.SkillComponentTypeKey, ref parsingError, ref parsingErrorMessage);

                SkillState.Component.Type skillComponentType = EnumHelpers.GetSkillComponentTypeFromString(componentData.SkillComponentTypeKey);

                // The component type decides which of buffType, activationRate and duration are
                // read; fields the type does not use keep their defaults.
                if (SkillHelpers.ComponentUsesBuffType(skillComponentType))
                {
                  JSONParserHelper.TryParseField(componentObj, "buffType", ref componentData.SkillComponentBuffTypeKey, ref parsingError, ref parsingErrorMessage);
                }
                if (SkillHelpers.ComponentUsesActivation(skillComponentType))
                {
                  JSONParserHelper.TryParseField(componentObj, "activationRate", ref componentData.ActivationRate, ref parsingError, ref parsingErrorMessage);
                }

                if (SkillHelpers.ComponentUsesDuration(skillComponentType))
                  JSONParserHelper.TryParseField(componentObj, "duration", ref componentData.Duration, ref parsingError, ref parsingErrorMessage);

                JSONObject damageMultipliersObj = new JSONObject();
                // Multipliers report into a local flag and message that are never checked, so a
                // component without multipliers is accepted with an empty list.
                bool parsedMultipliers = false;
                string parsedMultipliersErrorMessage = string.Empty;
                if (JSONParserHelper.TryGetChildObject(componentObj, "multipliers", ref damageMultipliersObj, ref parsedMultipliers, ref parsedMultipliersErrorMessage))
                {
                  if (damageMultipliersObj.IsArray)
                  {
                    foreach (JSONObject multiplierObj in damageMultipliersObj.list)
                    {
                      SkillComponentDamageMultiplierData multiplierData = new SkillComponentDamageMultiplierData();
                      JSONParserHelper.TryParseField(multiplierObj, "stat", ref multiplierData.Stat, ref parsingError, ref parsingErrorMessage);
                      JSONParserHelper.TryParseField(multiplierObj, "multiplier", ref multiplierData.Multiplier, ref parsingError, ref parsingErrorMessage);

                      componentData.DamageMultipliers.Add(multiplierData);
                    }
                  }
                }

                skillEffectData.Components.Add(componentData);
              }
            }
          }

          data.Effects.Add(skillEffectData);
        }
      }
    }

    // Warnings from the non-critical channel are logged separately from, and before, any critical
    // error.
    if (nonCriticalParsingError)
    {
      Debug.LogWarning(nonCriticalParsingErrorMessage + " in " + data.Key);
    }

    if (parsingError)
    {
      // The key is appended again so the log line ends with the skill it came from.
      Debug.LogError(parsingErrorMessage + " in " + data.Key);
    }
  }
}
