/*
 * Models a level and parses "levels" entries into it. A LevelData holds player start slots,
 * resource costs, rooms, and a dictionary of enemy definitions keyed by ID. Rooms hold enemy
 * placements whose ids are generated from the room index. ParseData fills each collection in turn
 * through the LevelData Add methods and the private ParseEnemy and ParseRoom helpers. After all
 * collections are read, rooms are sorted by Index and any collected errors are logged once with
 * the level key in the message.
 */
using System;
using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;

public class LevelResourceCostData
{
    public string ResourceKey;
    public int Amount;
}

/// <summary>
/// A player start position on the X/Z grid. The parser always sets Facing to East.
/// </summary>
public class LevelPlayerSlotData
{
    public int Index;
    public int StartX;
    public int StartZ;
    public Simulation.Direction Facing = Simulation.Direction.East;
}

/// <summary>
/// An enemy definition stored in LevelData.Enemies under its ID. PreviewIndex stays -1 unless
/// "previewIndex" is given.
/// </summary>
public class LevelEnemyData
{
    public string ID;
    public string EntityKey;
    public int Grade;
    public int Level;
    public int PreviewIndex = -1;
}

/// <summary>
/// One enemy placed in a room. Facing keeps its West default because the parser never sets it.
/// </summary>
public class LevelEnemyInstanceData
{
    public string Id;
    public string LevelEnemyKey;
    public int StartX;
    public int StartZ;
    public Simulation.Direction Facing = Simulation.Direction.West;
}

/// <summary>
/// Comparable by Index so List.Sort can order rooms.
/// </summary>
public class LevelRoomData : IComparable
{
    public int Index;
    public string EnvironmentKey;
    public List<LevelEnemyInstanceData> Enemies;

    public LevelRoomData()
    {
        Enemies = new List<LevelEnemyInstanceData>();
    }

    public void AddEnemyInstance(LevelEnemyInstanceData enemy)
    {
        if (enemy != null)
            Enemies.Add(enemy);
    }

    /// <summary>
    /// Sorts rooms by Index in ascending order. For example, a room with index 2 compared with one
    /// with index 5 gives a negative value.
    /// </summary>
    public int CompareTo(object obj)
    {
        LevelRoomData rhs = (LevelRoomData)obj;
        return Index.CompareTo(rhs.Index);
    }
}

public class LevelData
{
    public string Key;
    public string Name;
    public List<LevelPlayerSlotData> PlayerSlots;
    public List<LevelResourceCostData> ResourceCosts;
    public List<LevelRoomData> Rooms;
    public Dictionary<string, LevelEnemyData> Enemies;

    public LevelData()
    {
        PlayerSlots = new List<LevelPlayerSlotData>();
        ResourceCosts = new List<LevelResourceCostData>();
        Rooms = new List<LevelRoomData>();
        Enemies = new Dictionary<string, LevelEnemyData>();
    }

    public void AddPlayerSlot(int index, int x, int z, Simulation.Direction facing)
    {
        LevelPlayerSlotData playerSlot = new LevelPlayerSlotData();
        playerSlot.Index = index;
        playerSlot.StartX = x;
        playerSlot.StartZ = z;
        playerSlot.Facing = facing;

        PlayerSlots.Add(playerSlot);
    }

    /// <summary>
    /// Rejects null enemies, null IDs and repeated IDs, so the first enemy with a given ID is the
    /// one kept. The bool tells the caller whether it was stored.
    /// </summary>
    public bool AddEnemy(LevelEnemyData enemy)
    {
        if (enemy != null && enemy.ID != null && !Enemies.ContainsKey(enemy.ID))
        {
            Enemies.Add(enemy.ID, enemy);
            return true;
        }

        return false;
    }

    public void AddRoom(LevelRoomData room)
    {
        if (room != null)
            Rooms.Add(room);
    }

    public void AddResourceCost(string resourceKey, int amount)
    {
        LevelResourceCostData resCostData = new LevelResourceCostData();
        resCostData.ResourceKey = resourceKey;
        resCostData.Amount = amount;
        ResourceCosts.Add(resCostData);
    }
}

public class LevelDataholder : ContentDataHolder<LevelData>
{
	protected override void SetDataTypeIdentifier(out string identifier)
	{
		identifier = "levels";
	}

	protected override void ParseData(LevelData data, JSONObject jsonObject)
	{
		bool parsingError = false;
		string errorMessage = $"JSON Parsing error {DataTypeIdentifier} : ";
		JSONParserHelper.TryParseField(jsonObject, "key", ref data.Key, ref parsingError, ref errorMessage);
		// The key is read first so that every later error line carries this level's key in
		// brackets.
		errorMessage += $"[{data.Key}]";
		JSONParserHelper.TryParseField(jsonObject, "name", ref data.Name, ref parsingError, ref errorMessage);

		JSONObject playerSlots = new JSONObject();
		JSONParserHelper.TryGetChildObject(jsonObject, "playerSlots", ref playerSlots, ref parsingError, ref errorMessage);
		if (playerSlots.IsNull == false && playerSlots.IsArray)
		{
			//Reset player slots before adding new elements!
			data.PlayerSlots.Clear();
			foreach (var playerSlot in playerSlots.list)
			{
				int playerIndex = 0;
				int playerX = 0;
				int playerZ = 0;
				JSONParserHelper.TryParseField(playerSlot, "index", ref playerIndex, ref parsingError, ref errorMessage);
				JSONParserHelper.TryParseField(playerSlot, "startingX", ref playerX, ref parsingError, ref errorMessage);
				JSONParserHelper.TryParseField(playerSlot, "startingZ", ref playerZ, ref parsingError, ref errorMessage);
				// Facing is fixed to East here and is not read from the JSON.
				data.AddPlayerSlot(playerIndex, playerX, playerZ, Simulation.Direction.East);
			}
		}

        JSONObject enemies = new JSONObject();
        JSONParserHelper.TryGetChildObject(jsonObject, "enemies", ref enemies, ref parsingError, ref errorMessage);
        if (enemies.IsNull == false && enemies.IsArray)
        {
            //Reset enemies before adding new elements!
            data.Enemies.Clear();

            foreach (var enemy in enemies.list)
            {
                var enemyData = ParseEnemy(enemy, ref parsingError, ref errorMessage);
                // AddEnemy fails only on a missing or repeated ID, since ParseEnemy never returns null.
                if (data.AddEnemy(enemyData) == false)
                {
                    parsingError = true;
                    // The same message is used when the ID was missing, in which case the brackets
                    // are empty.
                    errorMessage += string.Format("\n Failed to add Enemy [{0}], since it alread exists!", enemyData.ID);
                }
            }

            // This block sits inside the enemies branch, so resource costs are read only when
            // "enemies" is an array; otherwise existing costs are kept.
            JSONObject resourceCosts = new JSONObject();
            JSONParserHelper.TryGetChildObject(jsonObject, "resourceCosts", ref resourceCosts, ref parsingError, ref errorMessage);
            if (resourceCosts.IsNull == false && resourceCosts.IsArray)
            {
                //Reset resource costs before adding new elements!
                data.ResourceCosts.Clear();

                foreach (var resourceCost in resourceCosts.list)
                {
                    string resCostKey = string.Empty;
                    int resCostAmount = 0;
                    JSONParserHelper.TryParseField(resourceCost, "key", ref resCostKey, ref parsingError, ref errorMessage);
                    JSONParserHelper.TryParseField(resourceCost, "amount", ref resCostAmount, ref parsingError, ref errorMessage);
                    data.AddResourceCost(resCostKey, resCostAmount);
                }
            }
        }

        JSONObject rooms = new JSONObject();
        JSONParserHelper.TryGetChildObject(jsonObject, "rooms", ref rooms, ref parsingError, ref errorMessage);
        if (rooms.IsNull == false && rooms.IsArray)
        {
            //Reset rooms before adding new elements!
            data.Rooms.Clear();
            foreach (var room in rooms.list)
            {
                data.AddRoom(ParseRoom(room, ref parsingError, ref errorMessage));
            }

            // Orders rooms by Index through LevelRoomData.CompareTo, whatever their order in the
            // JSON.
            data.Rooms.Sort();
        }

        if (parsingError)
        {
            Debug.LogError(errorMessage);
        }
    }

    /// <summary>
    /// Always returns a new object, filled as far as the fields allow. Errors go into the caller's
    /// shared flag and message.
    /// </summary>
    private LevelEnemyData ParseEnemy(JSONObject enemyJson, ref bool parsingError, ref string parsingErrorMessage)
    {
        LevelEnemyData enemyData = new LevelEnemyData();

        JSONParserHelper.TryParseField(enemyJson, "id", ref enemyData.ID, ref parsingError, ref parsingErrorMessage);
        JSONParserHelper.TryParseField(enemyJson, "entityKey", ref enemyData.EntityKey, ref parsingError, ref parsingErrorMessage);
        JSONParserHelper.TryParseField(enemyJson, "grade", ref enemyData.Grade, ref parsingError, ref parsingErrorMessage);
        JSONParserHelper.TryParseField(enemyJson, "level", ref enemyData.Level, ref parsingError, ref parsingErrorMessage);

        // "previewIndex" is optional, so without it the value stays -1.
        if (enemyJson.HasField("previewIndex"))
        {
            JSONParserHelper.TryParseField(enemyJson, "previewIndex", ref enemyData.PreviewIndex, ref parsingError, ref parsingErrorMessage);
        }

        return enemyData;
    }

    /// <summary>
    /// Builds a room and its enemy placements. The caller's error state is passed by ref so room
    /// errors land in the level's single log.
    /// </summary>
    private LevelRoomData ParseRoom(JSONObject roomJson, ref bool parsingError, ref string parsingErrorMessage)
    {
        LevelRoomData roomData = new LevelRoomData();
        JSONParserHelper.TryParseField(roomJson, "index", ref roomData.Index, ref parsingError, ref parsingErrorMessage);
        JSONParserHelper.TryParseField(roomJson, "environmentKey", ref roomData.EnvironmentKey, ref parsingError, ref parsingErrorMessage);

        JSONObject enemies = new JSONObject();
        JSONParserHelper.TryGetChildObject(roomJson, "enemies", ref enemies, ref parsingError, ref parsingErrorMessage);
        if (enemies.IsNull == false && enemies.IsArray)
        {
            int enemyCount = 0;
            foreach (var enemy in enemies.list)
            {
                LevelEnemyInstanceData enemyData = new LevelEnemyInstanceData();
                // Ids combine the room index with a counter that starts at 0 in each room. For
                // example, the second enemy of room 3 gets "Enemy_3_1". Reading the index before
                // this loop is needed for that.
                enemyData.Id = string.Format("Enemy_{0}_{1}", roomData.Index, enemyCount++);
                JSONParserHelper.TryParseField(enemy, "key", ref enemyData.LevelEnemyKey, ref parsingError, ref parsingErrorMessage);
                JSONParserHelper.TryParseField(enemy, "startX", ref enemyData.StartX, ref parsingError, ref parsingErrorMessage);
                JSONParserHelper.TryParseField(enemy, "startZ", ref enemyData.StartZ, ref parsingError, ref parsingErrorMessage);
                roomData.AddEnemyInstance(enemyData);
            }
        }

        return roomData;
    }
}
