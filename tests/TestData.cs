using System;
using System.IO;
using Prilalio.Json;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the shipped content, config and player template through the game's own parsers.
/// </summary>
public static class TestData
{
	public static string DataFile(string name)
	{
		return Path.Combine(AppContext.BaseDirectory, "GameSparksData", name);
	}

	public static JSONObject Read(string name)
	{
		return new JSONObject(File.ReadAllText(DataFile(name)));
	}

	public static void LoadContentAndPlayer()
	{
		EngineHost.DataFolder = Path.Combine(Path.GetTempPath(), "tank-game-tests", Guid.NewGuid().ToString("N"));
		GameData.Config.Load(Read("config.json"));
		GameData.Content.LoadAll(Read("content.json"));
		PlayerDataParser.Parse(Read("player.json"));
	}
}
