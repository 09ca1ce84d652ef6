/*
 * Fills a MenuButtonData from one JSON object for the "menuButtons" content type, collecting field
 * failures into one flag and message and reporting them as a single warning.
 */
using System;
using UnityEngine;
using Prilalio.Json;

public class MenuButtonDataholder : ContentDataHolder<MenuButtonData>
{
  protected override void ParseData(MenuButtonData data, JSONObject jsonObject)
  {
    bool parsingError = false;
    // Starts empty rather than with the type prefix, so the logged text holds only what the helper
    // appended.
    string parsingErrorMessage = String.Empty;

    JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "textUID", ref data.LocalizedTextUID, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "target", ref data.Target, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "iconKey", ref data.IconKey, ref parsingError, ref parsingErrorMessage);
    JSONParserHelper.TryParseField(jsonObject, "iconKey", ref data.IconKey, ref parsingError, ref parsingErrorMessage);
    
    // previewOnly is optional: the helper is only called when the field exists, so its absence
    // adds nothing to the error message.
    if(jsonObject.HasField("previewOnly"))
    {
      JSONParserHelper.TryParseField(jsonObject, "previewOnly", ref data.previewOnly, ref parsingError, ref parsingErrorMessage);
    }
    
    if (parsingError)
    {
      Debug.LogWarning(String.Format("MenuButtonDataholder: {0}", parsingErrorMessage));
    }
  }

  protected override void SetDataTypeIdentifier(out string identifier)
  {
    identifier = "menuButtons";
  }
}
