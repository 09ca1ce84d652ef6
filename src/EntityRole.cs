/*
 * Reads the key and name of an "entityRoles" entry into an EntityRoleData, logging any collected
 * parse errors once.
 */
using UnityEngine;
using Prilalio.Json;

/// <summary>
/// Holds the two string values parsed from one entityRoles entry.
/// </summary>
public class EntityRoleData
{
    public string Key;
    public string Name;
}

public class EntityRoleDataholder : ContentDataHolder<EntityRoleData>
{

	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "entityRoles";
	}

	protected override void ParseData(EntityRoleData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = $"JSON Parsing error {DataTypeIdentifier} : ";
		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);
		JSONParserHelper.TryParseField(jsonObject, "name", ref data.Name, ref parsingError, ref errorMessage);

		if (parsingError)
		{
			Debug.LogError(errorMessage);
		}
	}
}
