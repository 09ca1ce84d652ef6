/*
 * Reads one "campaigns" JSON entry into a CampaignData: key, name and icon key, then an optional
 * "worlds" array that is rebuilt into CampaignDataWorldData items and sorted. Every helper call
 * shares one error flag and one message by ref, so all failures for the entry are collected and
 * logged together at the end.
 */
using UnityEngine;
using Prilalio.Json;

public class CampaignDataholder : ContentDataHolder<CampaignData>
{

	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "campaigns";
	}

	protected override void ParseData(CampaignData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = $"JSON Parsing error {DataTypeIdentifier} : ";
		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);
		JSONParserHelper.TryParseField(jsonObject, "name", ref data.Name, ref parsingError, ref errorMessage);
		JSONParserHelper.TryParseField(jsonObject, "iconKey", ref data.IconKey, ref parsingError, ref errorMessage);

		if (jsonObject.HasField("worlds"))
		{
			// The list is cleared whenever "worlds" is present, even if it is null or not an
			// array, so such a value leaves no worlds; if the field is absent, the existing worlds
			// are kept.
			data.Worlds.Clear();
			JSONObject worldsField = jsonObject.GetField("worlds");
			if (worldsField.IsNull == false && worldsField.IsArray)
			{
				foreach (var world in worldsField.list)
				{
					CampaignDataWorldData wData = new CampaignDataWorldData();
					JSONParserHelper.TryParseField(world, "index", ref wData.Index, ref parsingError, ref errorMessage);
					JSONParserHelper.TryParseField(world, "key", ref wData.WorldKey, ref parsingError, ref errorMessage);

					data.Worlds.Add(wData);
				}
			}

			// Sort runs even when the list was just cleared and left empty.
			data.Worlds.Sort();
		}

		if (parsingError)
		{
			Debug.LogError(errorMessage);
		}
	}
}
