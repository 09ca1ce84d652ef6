/*
 * Describes a tutorial as start conditions plus ordered steps, each step with its own start
 * conditions and actions, and parses it from "tutorialData" JSON. The public static Parse lets
 * callers fill a TutorialData without a holder instance, passing the identifier used in the error
 * text. Only missing child arrays reach the shared error message; type, id, index, text and anchor
 * fields are read without error reporting.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Prilalio.Json;

public class TutorialData
{
  /// <summary>
  /// Unknown marks a type string that is present but unrecognised.
  /// </summary>
  public enum StartConditionType
  {
    Trigger,
    TutorialCompleted,
    Unknown,
  }

  public enum ActionType
  {
    ShowText,
    ShowArrow,
    Highlight,
    Unknown,
  }

  public string Key;
  public List<TutorialDataStartCondition> StartConditions = new List<TutorialDataStartCondition>();
  public List<TutorialDataStep> Steps = new List<TutorialDataStep>();
}

public class TutorialDataStartCondition
{
  /// <summary>
  /// If the type field is missing this keeps the enum default, Trigger, not Unknown.
  /// </summary>
  public TutorialData.StartConditionType Type;
  public string Id;
}

public class TutorialDataStep
{
  public int Index;
  public List<TutorialDataStartCondition> StartConditions = new List<TutorialDataStartCondition>();
  public List<TutorialDataAction> Actions = new List<TutorialDataAction>();
}

public class TutorialDataAction
{
  /// <summary>
  /// If the type field is missing this stays at ShowText, the enum default.
  /// </summary>
  public TutorialData.ActionType Type;
  public int TextId;
  public string ObjectId;
  public Vector2 Anchor;
}

public class TutorialDataholder : ContentDataHolder<TutorialData>
{
  protected override void SetDataTypeIdentifier(out string dataTypeIdentifier)
  {
    dataTypeIdentifier = "tutorialData";
  }

  protected override void ParseData(TutorialData data, JSONObject jsonObject)
  {
    Parse(data, jsonObject, DataTypeIdentifier);
  }
  
  public static void Parse(TutorialData data, JSONObject jsonObject, string dataTypeId)
  {
    bool parsingError = false;
    string parsingErrorMessage = string.Format("JSON Parsing error {0} : ", dataTypeId);

    JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref parsingErrorMessage);
    
    // Both lists are cleared before parsing, so reparsing an existing object replaces them even
    // when the arrays are absent.
    data.StartConditions.Clear();
    JSONObject startConditions = null;
    // TryGetChildObject must succeed and yield a non-null array; otherwise the list stays empty.
    if (JSONParserHelper.TryGetChildObject(jsonObject, "startConditions", ref startConditions, ref parsingError, ref parsingErrorMessage) && startConditions != null && startConditions.IsArray)
    {
      foreach (JSONObject conditionObj in startConditions.list)
      {
        ParseStartCondition(conditionObj, data.StartConditions);
      }
    }

    data.Steps.Clear();
    JSONObject steps = null;
    if (JSONParserHelper.TryGetChildObject(jsonObject, "steps", ref steps, ref parsingError, ref parsingErrorMessage) && steps != null && steps.IsArray)
    {
      foreach (JSONObject stepObj in steps.list)
      {
        // The error flag and message are passed down so a step's missing startConditions or
        // actions arrays are reported in this tutorial's log.
        ParseStep(stepObj, data.Steps, ref parsingError, ref parsingErrorMessage);
      }
    }

    if (parsingError)
    {
      Debug.LogError(parsingErrorMessage);
    }
  }

  static void ParseStartCondition(JSONObject jsonObject, List<TutorialDataStartCondition> conditionList)
  {
    TutorialDataStartCondition condition = new TutorialDataStartCondition();
    string typeString = string.Empty;
    if (JSONParserHelper.TryParseField(jsonObject, "type", ref typeString))
    {
      condition.Type = ConditionTypeStringToEnum(typeString);
    }

    // Read without error reporting; a missing id leaves the field at its default.
    JSONParserHelper.TryParseField(jsonObject, "id", ref condition.Id);

    conditionList.Add(condition);
  }

  static void ParseStep(JSONObject jsonObject, List<TutorialDataStep> stepList, ref bool parsingError, ref string parsingErrorMessage)
  {
    TutorialDataStep step = new TutorialDataStep();

    JSONParserHelper.TryParseField(jsonObject, "index", ref step.Index);

    step.StartConditions.Clear();
    JSONObject startConditions = null;
    if (JSONParserHelper.TryGetChildObject(jsonObject, "startConditions", ref startConditions, ref parsingError, ref parsingErrorMessage) && startConditions != null && startConditions.IsArray)
    {
      foreach (JSONObject conditionObj in startConditions.list)
      {
        ParseStartCondition(conditionObj, step.StartConditions);
      }
    }

    step.Actions.Clear();
    JSONObject actions = null;
    if (JSONParserHelper.TryGetChildObject(jsonObject, "actions", ref actions, ref parsingError, ref parsingErrorMessage) && actions != null && actions.IsArray)
    {
      foreach (JSONObject actionObj in actions.list)
      {
        ParseAction(actionObj, step.Actions);
      }
    }

    // Steps are appended in array order; Index is stored but not used for ordering here.
    stepList.Add(step);
  }

  static void ParseAction(JSONObject jsonObject, List<TutorialDataAction> actionList)
  {
    TutorialDataAction action = new TutorialDataAction();

    string typeString = string.Empty;
    if (JSONParserHelper.TryParseField(jsonObject, "type", ref typeString))
    {
      action.Type = ActionTypeStringToEnum(typeString);
    }

    JSONParserHelper.TryParseField(jsonObject, "textId", ref action.TextId);
    JSONParserHelper.TryParseField(jsonObject, "objectId", ref action.ObjectId);

    JSONObject anchorObj = null;
    // The anchor needs an array of at least two numbers, read through their float values;
    // otherwise it stays at the zero vector.
    if (JSONParserHelper.TryGetChildObject(jsonObject, "anchor", ref anchorObj) && anchorObj.IsArray && anchorObj.list.Count >= 2)
    {
      action.Anchor = new Vector2(anchorObj.list[0].f, anchorObj.list[1].f);
    }

    actionList.Add(action);
  }

  /// <summary>
  /// Matching is case-insensitive through ToUpper, e.g. "tutorialCompleted" becomes
  /// TUTORIALCOMPLETED; null, empty or unmatched strings give Unknown.
  /// </summary>
  static TutorialData.StartConditionType ConditionTypeStringToEnum(string typeString)
  {
    TutorialData.StartConditionType retEnum = TutorialData.StartConditionType.Unknown;

    if (!string.IsNullOrEmpty(typeString))
    {
      string str = typeString.ToUpper();
      switch (str)
      {
        case "TRIGGER":
          retEnum = TutorialData.StartConditionType.Trigger;
          break;

        case "TUTORIALCOMPLETED":
          retEnum = TutorialData.StartConditionType.TutorialCompleted;
          break;
      }
    }

    return retEnum;
  }

  /// <summary>
  /// Same scheme for actions: "showArrow" maps to ShowArrow, and anything unmatched to Unknown.
  /// </summary>
  static TutorialData.ActionType ActionTypeStringToEnum(string typeString)
  {
    TutorialData.ActionType retEnum = TutorialData.ActionType.Unknown;

    if (!string.IsNullOrEmpty(typeString))
    {
      string str = typeString.ToUpper();
      switch (str)
      {
        case "SHOWTEXT":
          retEnum = TutorialData.ActionType.ShowText;
          break;

        case "SHOWARROW":
          retEnum = TutorialData.ActionType.ShowArrow;
          break;

        case "HIGHLIGHT":
          retEnum = TutorialData.ActionType.Highlight;
          break;
      }
    }

    return retEnum;
  }
}
