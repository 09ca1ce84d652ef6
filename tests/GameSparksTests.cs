/*
 * Runs the GameSparks flow against the in-process server store. SignIn resets the engine host, the
 * server and the GameData singleton, builds the event manager and GameSparks objects, and runs
 * frames until device sign-in completes. Request queues an event the way the screens do and waits
 * for its completion event, so battle init and battle result travel the same path as in the game.
 * The replies are then checked on GameData.Player and, for the refused case, through the edited
 * server record. Dispose resets the engine host after each test so no objects carry over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using Prilalio.Events;
using Prilalio.Json;
using Simulation;
using UnityEngine;
using Xunit;
using EventType = Prilalio.Events.QueuedEventManager.QueuedEventType;

/// <summary>
/// The GameSparks path as the game joins it: device sign-in and the syncs by GameSparksGoldenGirls,
/// queued battle events sent by its GameSparksEventMediator, the replies applied by PlayerData.
/// </summary>
public class GameSparksTests : IDisposable
{
	public void Dispose()
	{
		EngineHost.Reset();
	}

	// A fresh start: new data folder and server store, and no GameData left by other tests, so
	// only the sign-in and the syncs fill it. Runs frames until the player is signed in.
	static GameSparksGoldenGirls SignIn()
	{
		// A fixed step of 1/30 s and a new temp folder per sign-in keep one test's saved data out
		// of the next.
		EngineHost.Reset();
		EngineHost.FixedDeltaTime = 1 / 30f;
		EngineHost.DataFolder = Path.Combine(Path.GetTempPath(), "tank-game-tests", Guid.NewGuid().ToString("N"));
		GameServer.Reset();
		// Clearing GameData's static _instance by reflection drops any player, content or language
		// data loaded by other tests.
		typeof(GameData).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		new GameObject("QueuedEventManager").AddComponent<QueuedEventManager>();
		GameObject gameSparks = new GameObject("GameSparks");
		GameSparksGoldenGirls girls = gameSparks.AddComponent<GameSparksGoldenGirls>();
		girls.DebugMode = false;
		gameSparks.AddComponent<GameSparksConnector>();
		// Gives sign-in 10 seconds of frames and fails if the player is still not logged in.
		Assert.True(EngineHost.RunUntil(() => girls.LoggedIn, 10f));
		return girls;
	}

	// Queues a request event as the screens do and returns the args of its completion event.
	static Dictionary<string, object> Request(EventType request, Dictionary<string, object> args, EventType completed)
	{
		Dictionary<string, object> reply = null;
		// The listener captures reply, and RunUntil polls it. It is registered before the request
		// is queued and frames run, and removed before the assert, so a timeout does not leave it
		// attached.
		QueuedEventManager.OnEvent listener = (type, replyArgs) => reply = replyArgs;
		QueuedEventManager.AddListener(completed, listener);
		QueuedEventManager.QueueEvent(request, args);
		bool arrived = EngineHost.RunUntil(() => reply != null, 10f);
		QueuedEventManager.RemoveListener(completed, listener);
		Assert.True(arrived);
		return reply;
	}

	/// <summary>
	/// Battle arguments for LEVEL_01_01 in WORLD_01 of CAMPAIGN_01, with the given unit ids as the
	/// team.
	/// </summary>
	static Dictionary<string, object> Battle(params string[] units)
	{
		return new Dictionary<string, object>
		{
			{ "levelKey", "LEVEL_01_01" }, { "worldKey", "WORLD_01" }, { "campaignKey", "CAMPAIGN_01" }, { "entities", units }
		};
	}

	static string Unit(string key)
	{
		// Turns a content key into the player's entity id for that tank.
		return GameData.Player.GetAllEntityData().Find(e => e.Key == key).Id;
	}

	[Fact]
	public void DeviceSignInLoadsPlayerAndSyncsConfigLanguageAndContent()
	{
		GameSparksGoldenGirls girls = SignIn();
		// The three syncs finish on their own after sign-in, so the test waits for all their
		// flags.
		Assert.True(EngineHost.RunUntil(() => girls.SyncedConfig && girls.SyncedContent && girls.SyncedLanguage, 10f));

		Assert.Equal(girls.Account.UserID, GameData.Player.GetAccountData().UID);
		Assert.NotNull(GameData.Content.GetData<LevelData>("LEVEL_01_02"));
		Assert.NotNull(GameData.Content.GetData<EntityData>("TANK_SCOUT"));
		// The language check takes the first entry of the test language file and looks up its text
		// by uniqueId.
		JSONObject text = TestData.Read("language.json").GetField("value").list[0];
		Assert.True(GameData.Language.Loaded);
		Assert.Equal(text.GetField("text").str, GameData.Language.GetLocalizedText((int)text.GetField("uniqueId").n));
		Assert.Equal("LEFT_MENU_DEFAULT", GameData.Config.LeftMenuLayout);
		Assert.NotNull(GameData.Content.GetData<LeftMenuLayoutData>(GameData.Config.LeftMenuLayout));
	}

	[Fact]
	public void WonBattleFinishesLevelUnlocksNextAndAddsXp()
	{
		SignIn();
		string unit = Unit("TANK_GUARDIAN");
		int energy = GameData.Player.GetResourceData("ENERGY_PVE").Amount;
		Assert.False(GameData.Player.HasUnlockedLevel("LEVEL_01_02"));

		// A successful init marks the level INIT and takes 5 ENERGY_PVE.
		Assert.True((bool)Request(EventType.BattleInit, Battle(unit), EventType.BattleInit_Complete)["success"]);
		Assert.Equal(LevelProgressState.INIT, GameData.Player.GetLevelProgress("LEVEL_01_01"));
		Assert.Equal(energy - 5, GameData.Player.GetResourceData("ENERGY_PVE").Amount);

		Dictionary<string, object> result = Battle(unit);
		// The result reports a win with no dead enemies and 150 XP as the reward.
		result.Add("deadEnemies", new List<EntityState>());
		result.Add("won", true);
		result.Add("rewardXp", 150);
		Assert.True((bool)Request(EventType.BattleResult, result, EventType.BattleResult_Complete)["success"]);

		Assert.Equal(LevelProgressState.FINISHED, GameData.Player.GetLevelProgress("LEVEL_01_01"));
		Assert.True(GameData.Player.HasBeatenLevel("LEVEL_01_01"));
		Assert.True(GameData.Player.HasUnlockedLevel("LEVEL_01_02"));
		// The 150 XP leaves the Guardian at level 2 with 50 XP.
		Assert.Equal(2, GameData.Player.GetEntityData(unit).Level);
		Assert.Equal(50, GameData.Player.GetEntityData(unit).Xp);
	}

	[Fact]
	public void BattleInitWithoutEnoughEnergyIsRefused()
	{
		GameSparksGoldenGirls girls = SignIn();
		JObject energy = GameServer.GetPlayer(girls.Account.UserID)["resources"].Children<JObject>().First(r => (string)r["key"] == "ENERGY_PVE");
		// Energy 2 with a regen time of now gives no regen, so the player stays below the 5 the
		// level costs.
		energy["amount"] = 2;
		energy["lastRegenString"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();

		Dictionary<string, object> reply = Request(EventType.BattleInit, Battle(Unit("TANK_GUARDIAN")), EventType.BattleInit_Complete);

		Assert.False((bool)reply["success"]);
		Assert.Contains("ENERGY_PVE", (string)reply["message"]);
		// A refused init sends no data and leaves the level UNLOCKED.
		Assert.False(reply.ContainsKey("data"));
		Assert.Equal(LevelProgressState.UNLOCKED, GameData.Player.GetLevelProgress("LEVEL_01_01"));
	}
}
