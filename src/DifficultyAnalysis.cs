/*
 * Walks every campaign in the game content down through its worlds, levels, rooms and enemies, and
 * writes a plain-text report in which each enemy gets a score and each room and level gets the sum
 * of the scores beneath it. A single StringBuilder is passed down the whole chain, so report lines
 * appear in traversal order. Worlds or levels whose keys resolve to no data are skipped without a
 * line. Only the entry point writes the finished report to a file in the temporary cache folder,
 * replacing any earlier result.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class DifficultyAnalysis
{
	/// <summary>
	/// The whole report is built in memory first and written to disk once, after every campaign has
	/// been walked.
	/// </summary>
	public static void AnalyzeLevelDifficulty()
	{
		StringBuilder sb = new StringBuilder();

		Dictionary<string, CampaignData> campaigns = GameData.Content.GetAllData<CampaignData>();
		foreach (KeyValuePair<string, CampaignData> kvp in campaigns)
		{
			AnalyzeCampaign(kvp.Value, sb);
		}

		DumpAnalysis(sb);
	}

	private static void AnalyzeCampaign(CampaignData campaignData, StringBuilder sb)
	{
		sb.AppendLine(string.Format("Campaign: {0}", campaignData.Key));

		foreach (CampaignDataWorldData worldData in campaignData.Worlds)
		{
			WorldData world = GameData.Content.GetData<WorldData>(worldData.WorldKey);
			if (world != null)
			{
				AnalyzeWorld(world, sb);
			}
		}

		sb.AppendLine(string.Empty);
	}

	private static void AnalyzeWorld(WorldData worldData, StringBuilder sb)
	{
		sb.AppendLine(string.Format("World: {0}", worldData.Key));

		foreach (WorldDataLevelData levelData in worldData.Levels)
		{
			LevelData level = GameData.Content.GetData<LevelData>(levelData.LevelKey);
			if (level != null)
			{
				AnalyzeLevel(level, sb);
			}
		}

		sb.AppendLine(string.Empty);
	}

	private static void AnalyzeLevel(LevelData levelData, StringBuilder sb)
	{
		sb.AppendLine(string.Format("Level: {0}", levelData.Key));
		int totalValue = 0;

		foreach (LevelRoomData roomData in levelData.Rooms)
		{
			// Each room's score starts at zero and is added to the level total, so a level's "->
			// n" line is the sum of its rooms' "-> n" lines.
			int roomValue = 0;
			AnalyzeRoom(roomData, levelData, sb, ref roomValue);
			totalValue += roomValue;
		}

		sb.AppendLine(string.Format("-> {0}", totalValue));
		sb.AppendLine(string.Empty);
	}

	private static void AnalyzeRoom(LevelRoomData levelRoomData, LevelData levelData, StringBuilder sb, ref int value)
	{
		sb.AppendLine(string.Format("Room: {0}", levelRoomData.Index));

		// Zeroed here as well, so the room total does not depend on what the caller passed in.
		value = 0;
		foreach (LevelEnemyInstanceData enemyInstanceData in levelRoomData.Enemies)
		{
			LevelEnemyData levelEnemyData = levelData.Enemies[enemyInstanceData.LevelEnemyKey];
			int enemyValue = 0;
			AnalyzeEnemy(enemyInstanceData, levelEnemyData, sb, ref enemyValue);

			value += enemyValue;
		}

		sb.AppendLine(string.Format("-> {0}", value));
		sb.AppendLine(string.Empty);
	}

	private static void AnalyzeEnemy(LevelEnemyInstanceData instanceData, LevelEnemyData enemyData, StringBuilder sb, ref int value)
	{
		// An enemy's score is the ATK stat scaled from a base of 100 by the enemy's level and
		// grade; the instance data only supplies the printed Id.
		value = ScalingHelpers.GetScaledStat(Simulation.Stat.ATK, 100, enemyData.Level, enemyData.Grade);
		sb.AppendLine(string.Format("Enemy: {0} -> {1}", instanceData.Id, value));
	}

	private static void DumpAnalysis(StringBuilder sb)
	{
		string folderPath = Path.Combine(Application.temporaryCachePath, "LevelAnalysis");
		if (!Directory.Exists(folderPath))
		{
			Directory.CreateDirectory(folderPath);
		}

		string path = Path.Combine(folderPath, "Result.txt");
		// Any earlier result is deleted so the file holds only this run.
		if (File.Exists(path))
		{
			File.Delete(path);
		}

		try
		{
			using (StreamWriter sw = File.CreateText(path))
			{
				sw.Write(sb.ToString());
			}
		}
		catch (IOException)
		{
			// A write failure only logs a warning; the log line below still reports the path
			// either way.
			Debug.LogWarning(string.Format("DifficultyAnalysis::DumpAnalysis() - Failed to write dump file \"{0}\"", path));
		}

		Debug.Log(string.Format("Level Analysis - Dumping result \"{0}\"", path));
	}

}
