/*
 * Reads a "leftMenuLayouts" entry into a key and an ordered list of button keys, logging any
 * problems as a warning.
 */
using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;

public class LeftMenuLayoutData
{
    public string Key;
    /// <summary>
    /// Keeps the order of the JSON array.
    /// </summary>
    public List<string> Buttons = new List<string>();
}

public class LeftMenuLayoutDataholder : ContentDataHolder<LeftMenuLayoutData>
{
	protected override void ParseData(LeftMenuLayoutData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = string.Empty;
		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);
		JSONObject buttons = new JSONObject();
		JSONParserHelper.TryGetChildObject(jsonObject, "buttons", ref buttons, ref parsingError, ref errorMessage);
		// Buttons are replaced only when "buttons" is an array; a missing or malformed value keeps
		// the existing list.
		if (!buttons.IsNull && buttons.IsArray)
		{
			//Reset collections before adding new elements!
			data.Buttons.Clear();

			foreach (var button in buttons.list)
			{
				// Elements are read through str, so each is expected to be a string.
				data.Buttons.Add(button.str);
			}
		}

		if (parsingError)
		{
			Debug.LogWarning(string.Format("LeftMenuLayoutDataholder: {0}", errorMessage));
		}
	}

	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "leftMenuLayouts";
	}
}
