using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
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

	public static string NewDataFolder()
	{
		return Path.Combine(Path.GetTempPath(), "tank-game-tests", Guid.NewGuid().ToString("N"));
	}

	/// <summary>
	/// Starts the game as the start program does, with no GameData or queued events left by an earlier start in this process.
	/// </summary>
	public static void Boot(string dataFolder)
	{
		typeof(GameData).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		foreach (string queue in new[] { "_eventQueue", "_processQueue" })
		{
			object events = typeof(Prilalio.Events.QueuedEventManager).GetField(queue, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			events.GetType().GetMethod("Clear").Invoke(events, null);
		}
		Launcher.Boot(dataFolder, true);
	}

	/// <summary>
	/// Runs frames until done, for at most that many real seconds (on the virtual clock frames outrun the servers' replies).
	/// </summary>
	public static bool Until(Func<bool> done, float seconds = 30f)
	{
		var clock = Stopwatch.StartNew();
		EngineHost.RunUntil(() => done() || clock.Elapsed.TotalSeconds > seconds || Sleep(), float.MaxValue);
		return done();
	}

	static bool Sleep()
	{
		Thread.Sleep(1);
		return false;
	}

	public static bool Shows(string text, float seconds = 30f)
	{
		return Until(() => Launcher.ScreenText().Contains(text), seconds);
	}

	/// <summary>
	/// A first start as a player makes it: the legal documents accepted, then a touch to Home. Returns the data folder.
	/// </summary>
	public static string StartAtHome(string dataFolder = null)
	{
		dataFolder = dataFolder ?? NewDataFolder();
		Boot(dataFolder);
		Xunit.Assert.True(Shows("LegalPopup"));
		Launcher.Execute("click AcceptButton");
		Xunit.Assert.True(Shows("Touch to start"));
		Launcher.Execute("touch");
		Xunit.Assert.True(Shows("<screen Home>"));
		return dataFolder;
	}
}
