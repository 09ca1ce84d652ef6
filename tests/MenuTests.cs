/*
 * Drives the menu screens through Launcher.Execute commands and checks each step against the
 * screen text. StartAtHome starts a new player and dismisses the two Home tutorial steps with
 * Escape. Go runs a command and asserts that the named screen is now shown, printing the screen
 * text on failure. ServerEnergy reads ENERGY_PVE from the server's stored player record, and Fight
 * returns the FightButton's Button component. The tests follow Home navigation, energy
 * regeneration, campaign/world/level choice, the story map and team setup up to the start of a
 * battle. Starting energy is 30, as the Home screen and the server record both show.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Linq;
using System.Reflection;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestData;

/// <summary>
/// The menu played from the start program: Home and navigation, campaign/world/level choice, team setup to battle start.
/// </summary>
public class MenuTests
{
	// A new player at Home (no GameData left by an earlier start in this process), with the Home tutorial's two steps
	// clicked away (the tutorial takes Escape first).
	static void StartAtHome()
	{
		TestData.StartAtHome();
		Assert.True(Shows("Welcome! Start the campaign here."));
		Launcher.Execute("key Escape");
		Assert.True(Shows("Win battles to unlock new levels."));
		Launcher.Execute("key Escape");
		// Waits for the second tutorial step to leave the screen before handing Home back to the
		// test.
		Assert.True(Until(() => !Launcher.ScreenText().Contains("Win battles")));
	}

	static void Go(string command, string screen)
	{
		Launcher.Execute(command);
		Assert.True(Shows("<screen " + screen + ">"), command + " did not show " + screen + ":\n" + Launcher.ScreenText());
	}

	static JObject ServerEnergy()
	{
		JObject player = GameServer.GetPlayer(GameData.Player.GetAccountData().UID);
		return player["resources"].Children<JObject>().First(r => (string)r["key"] == "ENERGY_PVE");
	}

	static Button Fight()
	{
		return GameObject.Find("FightButton").GetComponent<Button>();
	}

	[Fact]
	public void HomeListsTheContentsButtonsAndEachOpensItsScreenAndBackReturns()
	{
		StartAtHome();
		string home = Launcher.ScreenText();
		foreach (string label in new[] { "Campaign", "Summon", "Power Up", "Collection", "Browse", "Cheats", "Story", "See your tanks.", "\"30\"", "5000" })
		{
			Assert.Contains(label, home);
		}
		Go("click Cheats", "Cheat");
		Assert.Contains("TitleText: \"CHEAT\"", Launcher.ScreenText());
		Go("key Escape", "Home");
		Go("click Browse", "CollectionBrowser");
		Go("click Unit", "CollectionInfo");
		Go("click BackButton", "CollectionBrowser");
		Go("click HomeButton", "Home");
	}

	[Fact]
	public void TopBarEnergyRegeneratesFromTheLastRegenTime()
	{
		StartAtHome();
		PlayerData_Resource energy = GameData.Player.GetResourceData("ENERGY_PVE");
		energy.Amount = 20;
		// Two regens of 300 s done, 100 s into the third: 22 now, the next in 3:20.
		energy.LastRegen = GameData.Player.GetCurrentServerTime() - 700000;
		Launcher.Execute("click Energy");
		Assert.True(Shows("CurrentEnergyAmountText: \"22\""), Launcher.ScreenText());
		// Only the minutes digit of the remaining time is checked.
		Assert.Contains("RemainingTimeText: \"3:", Launcher.ScreenText());
	}

	[Fact]
	public void CampaignWorldAndLevelListsSetThePlayersChoiceAndShowLockedLevels()
	{
		StartAtHome();
		Go("click Campaign", "CampaignSelect");
		// The Training campaign's only level is already finished.
		Go("click Training", "WorldSelect");
		Go("click World", "LevelSelect");
		Assert.Contains("\"Training - Training Ground\"", Launcher.ScreenText());
		Assert.Contains("\"Finished\"", Launcher.ScreenText());
		Go("click BackButton", "WorldSelect");
		Go("click BackButton", "CampaignSelect");
		Go("click Campaign", "WorldSelect");
		// Clicking a campaign sets CurrentCampaign, and clicking a world sets CurrentWorld.
		Assert.Equal("CAMPAIGN_01", GameData.Player.CurrentCampaign);
		Go("click World", "LevelSelect");
		Assert.Equal("WORLD_01", GameData.Player.CurrentWorld);
		string levels = Launcher.ScreenText();
		Assert.Contains("Chapter 1 - First Contact", levels);
		Assert.Contains("Chapter 1 - Two Fronts", levels);
		// Exactly one line of the level list is locked.
		Assert.Single(levels.Split('\n'), l => l.Contains("\"Locked\""));
		Assert.DoesNotContain("Finished", levels);
		// Selecting a level opens TeamSetup for LEVEL_01_02.
		Go("send Level SelectLevel", "TeamSetup");
		Assert.Equal("LEVEL_01_02", GameData.Player.CurrentLevel);
		Launcher.Execute("click Enemies");
		Assert.True(Shows("<popup TeamSetupScreenEnemyPreviewPopup>"));
		string popup = Launcher.ScreenText();
		Assert.Contains("Guardian", popup.Substring(popup.IndexOf("<popup TeamSetupScreenEnemyPreviewPopup>")));
	}

	[Fact]
	public void StoryOpensTheLevelMapWithRewardsAndEnemiesAndStartsTheLastStartedLevel()
	{
		StartAtHome();
		Go("click Story", "CampaignLevelSelect");
		string map = Launcher.ScreenText();
		Assert.Contains("TitleText: \"CAMPAIGN - CHAPTER 1\"", map);
		Assert.Contains("LevelName: \"First Contact\"", map);
		Assert.Contains("NameText: \"Field Medic\"", map);
		Assert.Contains("NameText: \"Striker\"", map);
		Assert.Contains("Cost: \"5\"", map);
		// The Two Fronts window's button is not interactable, since that level is still locked.
		Assert.False(GameObject.FindObjectsOfType<LevelInfoWindow>().Single(w => w.GetComponentsInChildren<Text>().Any(t => t.text == "Two Fronts")).Button.interactable);
		Go("click StartButton", "TeamSetup");
		Assert.Equal("LEVEL_01_01", GameData.Player.CurrentLevel);
		Assert.Equal("WORLD_01", GameData.Player.CurrentWorld);
	}

	[Fact]
	public void FightSpendsTheEnergyAndLoadsTheBattleWithEachUnitInItsSlot()
	{
		StartAtHome();
		Go("click Story", "CampaignLevelSelect");
		Go("click StartButton", "TeamSetup");
		Assert.Contains("EnergyCostText: \"5\"", Launcher.ScreenText());
		// The clicks fill slots 0 to 2 with Striker, Guardian and Field Medic. The second Guardian
		// click takes Guardian out again, leaving slot 1 as an empty id.
		Launcher.Execute("click Striker");
		Launcher.Execute("click Guardian");
		Launcher.Execute("click Field Medic");
		Launcher.Execute("click Guardian");
		Assert.True(Fight().interactable);
		Launcher.Execute("click FightButton");
		Assert.True(Shows("ExitBattleButton"));
		Assert.True(Until(() => ClientState.Instance.Game.Initialized));

		// Energy goes from 30 to 25 after paying the level's cost of 5, on the server and on the
		// client alike.
		Assert.Equal(25, (int)ServerEnergy()["amount"]);
		Assert.Equal(25, GameData.Player.GetCurrentEnergy());
		string[] units = GameData.Player.CurrentLevelUnits;
		Assert.Equal(new[] { "TANK_STRIKER", "", "TANK_MEDIC" }, units.Select(id => id.Length == 0 ? "" : GameData.Player.GetEntityData(id).Key));
		// The level's slot 2 starts at (2,2).
		Simulation.EntityState medic = ClientState.Instance.Game.ActiveEntityState[0].Single(e => e.Id == units[2]);
		Assert.Equal(2, medic.Position.X);
		Assert.Equal(2, medic.Position.Z);
	}

	[Fact]
	public void FightIsRefusedWithNoUnitChosenOrTooLittleEnergy()
	{
		StartAtHome();
		Go("click Story", "CampaignLevelSelect");
		Go("click StartButton", "TeamSetup");
		// With no unit chosen, Fight is not interactable. A click followed by a wait stays on
		// TeamSetup.
		Assert.False(Fight().interactable);
		Launcher.Execute("click FightButton");
		Launcher.Execute("wait 1");
		Assert.Contains("<screen TeamSetup>", Launcher.ScreenText());

		PlayerData_Resource energy = GameData.Player.GetResourceData("ENERGY_PVE");
		// Energy 2 with a regen time of now stays under the cost of 5, so Fight stays disabled
		// even with a unit chosen.
		energy.Amount = 2;
		energy.LastRegen = GameData.Player.GetCurrentServerTime();
		Launcher.Execute("click Striker");
		Assert.False(Fight().interactable);
		Launcher.Execute("click FightButton");
		Launcher.Execute("wait 1");
		Assert.Contains("<screen TeamSetup>", Launcher.ScreenText());
		// Neither refused fight spent server energy.
		Assert.Equal(30, (int)ServerEnergy()["amount"]);
	}
}
