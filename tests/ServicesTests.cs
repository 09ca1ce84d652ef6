/*
 * Tests that boot the game through TestData and drive it with Launcher text commands such as
 * click, touch, key, offline and quit. They then poll the screen text, the console, saved files or
 * engine objects until the expected state appears. Most begin with StartAtHome, the full first
 * start to Home; the others boot a fresh folder and stop at the legal popup. Telemetry is checked
 * through the captured console, where events sent to the telemetry server print as "[telemetry]"
 * lines.
 */
using System;
using System.IO;
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestData;

/// <summary>
/// Connectivity, telemetry, localization, assets, audio and backdrops, with the game started as a player starts it.
/// </summary>
public class ServicesTests
{
	// Runs the action with the console captured; returns a reader of what was printed so far.
	static void Captured(Action<Func<string>> action)
	{
		// Output may be written off the test thread, so writes go through a synchronized wrapper,
		// and the reader given to the action locks that same wrapper before reading the buffer.
		var output = new StringWriter();
		TextWriter console = Console.Out, captured = TextWriter.Synchronized(output);
		Console.SetOut(captured);
		try
		{
			action(() => { lock (captured) { return output.ToString(); } });
		}
		finally
		{
			// Restored in finally, so a failed assertion does not leave later tests printing into
			// this buffer.
			Console.SetOut(console);
		}
	}

	[Fact]
	public void LosingTheConnectionShowsTheWarningAndRegainingItClearsIt()
	{
		StartAtHome();
		Launcher.Execute("offline");
		Assert.True(Shows("No internet connection", 10f));
		Launcher.Execute("online");
		// Clearing is polled for, like the warning; the Campaign click after it checks that
		// navigation works again.
		Assert.True(Until(() => !Launcher.ScreenText().Contains("No internet connection"), 10f));
		Launcher.Execute("click Campaign");
		Assert.True(Shows("<screen CampaignSelect>", 10f));
	}

	[Fact]
	public void ServerLostWithTheInternetUpShowsTheServerWarning()
	{
		StartAtHome();
		GameSparksConnector.SetAvailable(false);
		Assert.True(Shows("Server unavailable", 10f));
		GameSparksConnector.SetAvailable(true);
		// Clearing is checked by the popup's name, PopupStandard, not by its message.
		Assert.True(Until(() => !Launcher.ScreenText().Contains("PopupStandard"), 10f));
	}

	[Fact]
	public void StartLoginGameplayAndExitEventsReachTheTelemetryServer()
	{
		Captured(text =>
		{
			StartAtHome();
			// The Home tutorial's steps are gameplay events, sent on the manager's polling interval; a step's end names that step.
			Assert.True(Shows("Welcome! Start the campaign here."));
			Launcher.Execute("key Escape");
			// The trailing space stops a step such as 05 from matching step 0; thirty seconds
			// covers the manager's polling interval.
			Assert.True(Until(() => text().Split('\n').Any(line => line.StartsWith("[telemetry] tutorial_action") && line.Contains("tutorial_step=0 ") && line.Contains("action=complete")), 30f));
			Launcher.Execute("quit");
			Assert.True(Until(() => text().Contains("[telemetry] exit_game exit_type=exit"), 10f));
			string all = text();
			Assert.Contains("[telemetry] start_game loadtype=cold", all);
			Assert.Contains("[telemetry] login", all);
			Assert.Single(all.Split('\n'), line => line.StartsWith("[telemetry] start_game"));
		});
	}

	[Fact]
	public void TheLogDumpHandlerWhenChosenDumpsTheGameplayEvents()
	{
		Captured(text =>
		{
			TestData.Boot(NewDataFolder());
			// The handler is chosen before the manager's Start is called, the order this test
			// relies on.
			TelemetryManager.Instance.GameplayTelemetryHandler = TelemetryHandlerTypes.LOG_DUMP;
			TelemetryManager.Instance.Start();
			Assert.True(Shows("LegalPopup"));
			Launcher.Execute("click AcceptButton");
			Assert.True(Shows("Touch to start"));
			Launcher.Execute("touch");
			Assert.True(Until(() => text().Contains("Logging 1 telemetry events"), 30f));
			Assert.Contains("tutorial_action", text());
			// The event name appears in the dump but not in the "[telemetry]" form the server
			// route prints, so it was dumped, not sent.
			Assert.DoesNotContain("[telemetry] tutorial_action", text());
		});
	}

	[Fact]
	public void TextsComeByUidFromTheLanguageAndThePlayersOverridesWin()
	{
		string data = StartAtHome();
		Assert.Contains("Header: \"Story\"", Launcher.ScreenText());
		string store = Directory.GetFiles(data, "gamesparks-server.json", SearchOption.AllDirectories).Single();
		JObject saved = JObject.Parse(File.ReadAllText(store));
		JObject player = (JObject)((JObject)saved["players"]).Properties().Single().Value;
		// This overrides English uid 1101, the uid shown as the Story header; Description has no
		// override and keeps the language's string.
		player["localizationOverrides"] = new JArray(new JObject { ["language"] = "en", ["id"] = 1101, ["text"] = "Your story" });
		File.WriteAllText(store, saved.ToString());

		// The touch text starts visible until the first scene's Start hides it for the loading.
		TestData.Boot(data);
		Launcher.Frame();
		Assert.True(Shows("Touch to start"));
		Launcher.Execute("touch");
		Assert.True(Shows("<screen Home>"));
		string home = Launcher.ScreenText();
		Assert.Contains("Header: \"Your story\"", home);
		Assert.Contains("Description: \"Continue the campaign.\"", home);

		// A dynamic text fills its arguments into the language's string (the reward popup's scroll text).
		var args = new System.Collections.Generic.Dictionary<string, object> { ["Popup"] = "RewardPopup", [RewardPopUp.RewardsArgumentString] = new VO_BattleRewards { Scrolls = new[] { "SCROLL_UNKNOWN" } } };
		// The popup name and its rewards travel as event arguments; the scroll key is filled into
		// the language's template to form the expected sentence.
		Prilalio.Events.QueuedEventManager.QueueEvent(Prilalio.Events.QueuedEventManager.QueuedEventType.ShowPopup, args);
		Assert.True(Shows("You found a Unknown Blueprint (grade 1-2).", 10f), Launcher.ScreenText());
	}

	[Fact]
	public void AssetKeysResolveByTheirSourceAndUnknownKeysGiveNothing()
	{
		TestData.Boot(NewDataFolder());
		Assert.True(Shows("LegalPopup"));
		Sprite icon = AssetLoader.Instance.GetAssetByKey<Sprite>("SCROLL_UNKNOWN");
		Assert.NotNull(icon);
		Assert.Equal("SCROLL_UNKNOWN", icon.name);
		Assert.NotNull(AssetLoader.Instance.GetPrefabByKey<Tank>("TANK_STRIKER"));
		// A key missing from the master file gives null rather than throwing.
		Assert.Null(AssetLoader.Instance.GetAssetByKey<Sprite>("NOT_IN_THE_MASTER_FILE"));
	}

	[Fact]
	public void AudioCollectionsPlayTheirClipsForMusicAndClicks()
	{
		StartAtHome();
		var handler = UnityEngine.Object.FindObjectOfType<AudioHandler>();
		Assert.True(Until(() => handler.gameObject.GetComponents<AudioSource>().Any(s => s.clip != null && s.clip.name == "MUSIC_MENU" && s.volume == 1f), 10f));
		Launcher.Execute("click Campaign");
		// Checked without waiting, so the click sound is set within the click command itself.
		Assert.Contains(handler.SoundEffectAudioSource.GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == "SFX_CLICK");
	}

	[Fact]
	public void BackdropScenesLoadAndUnloadAndReportBack()
	{
		TestData.Boot(NewDataFolder());
		// Nullable flags: null means that callback never ran; true or false is what it reported.
		bool? loaded = null, unloaded = null, dropped = null;
		int uid = BackdropManager.Instance.LoadBackdrop("SummonBackdrop", ok => loaded = ok);
		Assert.True(Until(() => loaded == true && SceneManager.GetSceneByName("SummonBackdrop").isLoaded, 5f));
		BackdropManager.Instance.UnloadBackdrop(uid, ok => unloaded = ok);
		Assert.True(Until(() => unloaded == true && !SceneManager.GetSceneByName("SummonBackdrop").isLoaded, 5f));

		// Unloading one still loading: the load never reports, the unload does.
		loaded = null;
		int pending = BackdropManager.Instance.LoadBackdrop("LevelBackdrop", ok => loaded = ok);
		BackdropManager.Instance.UnloadBackdrop(pending, ok => dropped = ok);
		Assert.True(Until(() => dropped == true, 5f));
		Assert.Null(loaded);
		Assert.False(SceneManager.GetSceneByName("LevelBackdrop").isLoaded);
	}
}
