/*
 * Plays the summon, power-up, evolve and collection screens through Launcher.Execute text commands
 * such as click, send and key. Each step is checked against the shown screen text with the Shows
 * and Until helpers from TestData. Each test starts a new player at Home, and the asserts show
 * that this player owns three tanks: Striker, Guardian and Field Medic. Owned looks up a tank by
 * content key, so a tank consumed as power-up material reads as null. Resource and entity changes
 * are read from GameData.Player, and in one test the server-side player record from GameServer is
 * read as well.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using static TestData;

/// <summary>
/// Summon, power-up and evolve, and the collection screens, played from the start program.
/// </summary>
public class CollectionTests
{
	/// <summary>
	/// Returns the first owned tank with the content key, or null when none is owned, for example
	/// after it was spent as material.
	/// </summary>
	static PlayerData_Entity Owned(string key)
	{
		return GameData.Player.GetAllEntityData().FirstOrDefault(e => e.Key == key);
	}

	[Fact]
	public void OpeningAScrollUsesItAndShowsTheNewTank()
	{
		StartAtHome();
		Launcher.Execute("click Summon");
		Assert.True(Shows("Unknown Blueprint"));
		Launcher.Execute("click Open");
		// Waits for the summoned tank to arrive; the count goes from 3 to 4.
		Assert.True(Until(() => GameData.Player.GetAllEntityData().Count == 4));
		// Exactly one scroll is marked used by the opening.
		Assert.Single(GameData.Player.GetAllScrolls().Values, s => s.Used);
		// The newest tank is the last one in the list.
		PlayerData_Entity summoned = GameData.Player.GetAllEntityData().Last();
		Assert.InRange(summoned.Grade, 1, 2);

		// The result panel comes back on with the summon animation's result clip.
		Launcher.Execute("send Summon PlayClip");
		Assert.True(Shows("Name: \"" + GameData.Content.GetData<EntityData>(summoned.Key).Name + "\""));
	}

	[Fact]
	public void ARefusedScrollShowsTheNetworkErrorAndKeepsTheScroll()
	{
		StartAtHome();
		// The server's MANA runs short while the client still shows enough, so the server refuses the opening.
		var player = GameSparks.Core.GameServer.GetPlayer(GameData.Player.GetAccountData().UID);
		player["resources"].First(r => (string)r["key"] == "MANA")["amount"] = 0;
		Launcher.Execute("click Summon");
		Assert.True(Shows("Unknown Blueprint"));
		Launcher.Execute("click Open");
		Assert.True(Shows("The blueprint could not be opened. Please try again."));
		// After the refusal, the client still has its three tanks and every scroll is unused.
		Assert.Equal(3, GameData.Player.GetAllEntityData().Count);
		Assert.DoesNotContain(GameData.Player.GetAllScrolls().Values, s => s.Used);
	}

	[Fact]
	public void TrainingConsumesTheMaterialAndWarnsOfAHigherGradeMaterial()
	{
		StartAtHome();
		Launcher.Execute("click Power Up");
		Launcher.Execute("click PowerUpScreenCollectionPopupButton");
		Assert.True(Shows("<popup PowerUpScreenCollectionPopup>"));
		// Striker is picked as the tank to train, then Guardian as its material.
		Launcher.Execute("click Striker");
		Assert.True(Shows("TankNameText: \"Striker\""));
		Launcher.Execute("click Guardian");
		Launcher.Execute("click TrainButton");
		Assert.True(Until(() => Owned("TANK_GUARDIAN") == null));
		// The Guardian material gives 50 XP, which the screen shows as 50%.
		Assert.Equal(50, Owned("TANK_STRIKER").Xp);
		Assert.True(Shows("Number: \"50%\""));

		// A material of a higher grade than the trained tank: the code warns first and Cancel sends nothing.
		Launcher.Execute("click PowerUpScreenCollectionPopupButton");
		Launcher.Execute("click Field Medic");
		Assert.True(Shows("TankNameText: \"Field Medic\""));
		Launcher.Execute("click Striker");
		Launcher.Execute("click TrainButton");
		Assert.True(Shows("higher grade than the tank you are training"));
		Launcher.Execute("click Cancel");
		// Only Striker and Field Medic remain after Guardian was spent. Cancel consumed nothing,
		// so the count stays at 2.
		Assert.Equal(2, GameData.Player.GetAllEntityData().Count);
	}

	[Fact]
	public void CollectionPowerUpPanelFeedsTheChosenMaterialToTheShownUnit()
	{
		StartAtHome();
		Launcher.Execute("click See your tanks.");
		Launcher.Execute("click Unit");
		Assert.True(Shows("PreviewNameText: \"Field Medic\""));
		Launcher.Execute("click PowerUpTab");
		Assert.True(Shows("MaterialUnit: [click]"));
		Launcher.Execute("click Guardian");
		// The shown power-up cost is 100.
		Assert.True(Shows("PowerUpButtonText: \"100\""));
		Launcher.Execute("click PowerUpButton");
		Assert.True(Shows("PowerUpResultXPText: \"50.0%\""));
		// Guardian is used up and its XP goes to the Field Medic.
		Assert.Null(Owned("TANK_GUARDIAN"));
		Assert.Equal(50, Owned("TANK_MEDIC").Xp);
		Launcher.Execute("click OkButton");
		// After Ok, the screen shows two material slots again; splitting on the label gives 3
		// pieces.
		Assert.True(Until(() => Launcher.ScreenText().Split("MaterialUnit:").Length == 3));
	}

	[Fact]
	public void CollectionPowerUpPanelShowsTheUnitsAttackAndEvolvesIt()
	{
		StartAtHome();
		Launcher.Execute("click Cheats");
		// The cheat raises every tank to level 5, the maximum level shown for this content.
		Launcher.Execute("click CHEAT_MaxLevelAllCharacters");
		Assert.True(Until(() => Owned("TANK_GUARDIAN").Level == 5));
		Launcher.Execute("click HomeButton");
		Launcher.Execute("click See your tanks.");
		Launcher.Execute("click Guardian");
		Launcher.Execute("click PowerUpTab");
		// The level 5 Guardian's ATK is 80 (its CON gives 900 HP).
		Assert.True(Shows("InfoATKStatText: \"80\""));
		Assert.Contains("PreviewPowerUpATKBeforeText: \"80\"", Launcher.ScreenText());

		// A material of the same grade raises the max-level unit's subgrade, which opens evolution.
		Launcher.Execute("click Field Medic");
		Launcher.Execute("click PowerUpButton");
		// Subgrade 1 is what unlocks the evolve button. A Field Medic of the same grade gives that
		// subgrade to the max-level Guardian.
		Assert.True(Until(() => Owned("TANK_GUARDIAN").Subgrade == 1));
		Launcher.Execute("click OkButton");
		Launcher.Execute("click Striker");
		Assert.True(Shows("EvolveButtonText: \"500\""));
		Launcher.Execute("click EvolveButton");
		Assert.True(Until(() => Owned("TANK_GUARDIAN").Grade == 2));
		// The result panel still shows the pre-evolve ATK of 80.
		Assert.True(Shows("PowerUpResultATKBeforeText: \"80\""));
		// The MANA balance after paying both the power-up and the 500 shown for evolving.
		Assert.Equal(4400, GameData.Player.GetResourceData("MANA").Amount);
	}

	[Fact]
	public void EvolvingAFullyTrainedUnitRaisesItsGrade()
	{
		StartAtHome();
		Launcher.Execute("click Cheats");
		Launcher.Execute("click CHEAT_MaxLevelAllCharacters");
		Assert.True(Until(() => Owned("TANK_GUARDIAN").Level == 5));
		Launcher.Execute("click HomeButton");
		Launcher.Execute("click Power Up");
		Launcher.Execute("click PowerUpScreenCollectionPopupButton");
		Launcher.Execute("click Guardian");
		Launcher.Execute("click Field Medic");
		Launcher.Execute("click TrainButton");
		Assert.True(Until(() => Owned("TANK_GUARDIAN").Subgrade == 1));
		Assert.True(Shows("PromoteCostText: \"500\""));
		Launcher.Execute("click PromoteButton");
		Assert.True(Until(() => Owned("TANK_GUARDIAN").Grade == 2));
		// Evolving to grade 2 resets the level to 1.
		Assert.Equal(1, Owned("TANK_GUARDIAN").Level);
		Assert.Equal(4400, GameData.Player.GetResourceData("MANA").Amount);
		// The new grade's stars turn silver (the gold subgrade star is spent).
		Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<PowerUpStar>().Count(star => star.SilverStarIcon.gameObject.activeInHierarchy) == 2));
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<PowerUpStar>(), star => star.GoldStarIcon.gameObject.activeInHierarchy);
	}

	[Fact]
	public void CollectionScreensListTheUnitsAndShowOne()
	{
		StartAtHome();
		Launcher.Execute("click Browse");
		Assert.True(Shows("<screen CollectionBrowser>"));
		string list = Launcher.ScreenText();
		// The browser lists the tanks in this order: Striker before Guardian, and Guardian before
		// Field Medic.
		Assert.True(list.IndexOf("Striker") < list.IndexOf("Guardian") && list.IndexOf("Guardian") < list.IndexOf("Field Medic"));
		Launcher.Execute("click Guardian");
		Assert.True(Shows("<screen CollectionInfo>"));
		Assert.Contains("Max level 5", Launcher.ScreenText());
		// The Guardian's info screen shows the number 450.
		Assert.Contains("Number: \"450\"", Launcher.ScreenText());
		Launcher.Execute("click StatsInfoPopupButton");
		Assert.True(Shows("Damage a tank can take."));

		Launcher.Execute("click HomeButton");
		Launcher.Execute("click See your tanks.");
		Assert.True(Shows("<screen CharacterCollection>"));
		Launcher.Execute("click Unit");
		Assert.True(Shows("PreviewNameText: \"Field Medic\""));
		Assert.Contains("InfoMaxLevelText: \"5\"", Launcher.ScreenText());
	}
}
