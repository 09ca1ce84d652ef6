/*
 * Turns a "dropTable" entry into a DropTableData holding a list of Table objects. Each table pairs
 * a reward type, converted from its string, with a list of entity keys. A table is added only when
 * its "entityList" is an array, and errors for the whole entry are logged once at the end.
 */
using System;
using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;

public class Table
{
    public DropTableRewardType RewardType;
    public List<string> EntityKeys;

    /// <summary>
    /// Comparison is case-insensitive through ToUpper, so "tanks" and "Tanks" both give Tank; any
    /// other text returns Count as the "no match" value.
    /// </summary>
    public static DropTableRewardType GetRewardTypeFromString(string rewardTypeString)
    {
        switch (rewardTypeString.ToUpper())
        {
            case "TANKS":
                return DropTableRewardType.Tank;
            case "SCROLLS":
                return DropTableRewardType.Scroll;
        }
        return DropTableRewardType.Count;
    }
}

public class DropTableData
{
    public string Key;
    public List<Table> Tables = new List<Table>();
}

public class DropTableDataholder : ContentDataHolder<DropTableData>
{
	protected override void ParseData(DropTableData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = $"JSON Parsing error {DataTypeIdentifier} : ";

		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);
		JSONObject tables = new JSONObject();
		JSONParserHelper.TryGetChildObject(jsonObject, "tables", ref tables, ref parsingError, ref errorMessage);

		// Tables are appended without clearing, so parsing into data that already holds tables
		// adds to them.
		if (tables.IsNull == false && tables.IsArray)
		{
			foreach (var tableData in tables.list)
			{
				string rewardType = string.Empty;
				JSONObject entityList = new JSONObject();
				JSONParserHelper.TryParseField(tableData, "rewardType", ref rewardType, ref parsingError, ref errorMessage);
				JSONParserHelper.TryGetChildObject(tableData, "entityList", ref entityList, ref parsingError, ref errorMessage);

				// A table whose "entityList" is missing or not an array is dropped entirely,
				// reward type included.
				if (entityList.IsNull == false && entityList.IsArray)
				{
					Table newTable = new Table();
                    newTable.RewardType = Table.GetRewardTypeFromString(rewardType);
					newTable.EntityKeys = new List<string>(entityList.Count);
					for (int i=0; i<entityList.Count; i++)
					{
						// Each element is read through its str field, so elements are expected to
						// be strings.
						newTable.EntityKeys.Add(entityList[i].str);
					}
					data.Tables.Add(newTable);
				}
			}
		}

		if (parsingError)
		{
			Debug.LogError(errorMessage);
		}
	}

	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "dropTable";
	}
}
