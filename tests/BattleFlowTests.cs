using System;
using System.IO;
using System.Linq;
using System.Threading;
using Simulation;
using UnityEngine;
using Xunit;
using static TestData;

/// <summary>
/// A battle played as a player plays it: from Home through team setup into the Ingame scene the start builds,
/// deployed and fought with its buttons and taps on the grid, to the result screen and back.
/// </summary>
public class BattleFlowTests
{
	const string Level = "LEVEL_01_02";

	static GameState Game
	{
		get { return ClientState.Instance.Game; }
	}

	static EntityState Unit(string key)
	{
		return EntityHelpers.GetAllEntitiesOfTeam(Game, Team.Player).Concat(EntityHelpers.GetAllEntitiesOfTeam(Game, Team.Enemy)).First(e => e.Id == key || e.EntityKey == key);
	}

	// A fresh player from Home into the deployment of "Two Fronts" (two rooms) with the three starting units.
	static void Deploy()
	{
		TestData.StartAtHome();
		foreach (string line in new[] { "click Campaign", "click Campaign", "click World", "click Level", "click Striker", "click Guardian", "click Field Medic", "click FightButton" })
		{
			Launcher.Execute(line);
		}
		Assert.True(Until(() => Game.Initialized && Launcher.ScreenText().Contains("\"Confirm\"")));
	}

	// Confirms the deployment and waits for the battle's buttons (the game keeps auto mode across battles: start in manual).
	static void Fight()
	{
		Launcher.Execute("click ConfirmButton");
		Assert.True(Shows("AutoManualButton"));
		if (StateObjectInGame.IsAutoMode)
		{
			Launcher.Execute("click AutoManualButton");
		}
	}

	// A finger on a grid tile, for one frame in that phase (put down, or lifted).
	static void Finger(int x, int z, TouchPhase phase)
	{
		GridVisualizationHelpers.GetWorldPositionFromGridPosition(x, z, out Vector3 world);
		EngineHost.SetTouches(new Touch { fingerId = 0, position = Camera.main.WorldToScreenPoint(world), phase = phase });
		Launcher.Frame();
	}

	static bool Overlay(string state, int x, int z)
	{
		return GameObject.Find(string.Format("Deployment Overlay {0} [{1},{2}]", state, x, z)) != null;
	}

	static void Forfeit()
	{
		Launcher.Execute("click ExitBattleButton");
		Assert.True(Shows("Leave the battle?"));
		Launcher.Execute("click OK");
	}

	[Fact]
	public void AutoBattleIsWonThroughBothRoomsAndTheRewardsReachThePlayer()
	{
		Deploy();
		Fight();
		Launcher.Execute("click AutoManualButton");
		while (StateObjectInGame.SpeedScale != 3)
		{
			Launcher.Execute("click SpeedToggleButton");
		}

		// A skill's name rises from its tank as the battle plays.
		SkillText skillText = null;
		Assert.True(Until(() => (skillText = UnityEngine.Object.FindObjectOfType<SkillText>()) != null, 60f));
		Vector3 textStart = skillText.transform.position;
		Launcher.Frame();
		Assert.NotEqual(textStart, skillText.transform.position);

		Assert.True(Shows("\"Victory\"", 120f));
		Assert.Equal(Team.Player, Game.Winner);
		Assert.Equal(1, Game.CurrentRoomIndex);
		Assert.Equal(4, EntityHelpers.GetAllDeadEnemyEntitiesInLevel(Game).Count);
		Assert.True(Shows("SoftCurrencyAmountText: \"100\""));
		Assert.Equal(5100, GameData.Player.GetResourceData("MANA").Amount);
		Assert.True(GameData.Player.GetLevelProgressData(Level).Won);
		Assert.All(GameData.Player.CurrentLevelUnits, id => Assert.True(GameData.Player.GetEntityData(id).Level > 1));

		Assert.True(Until(() => { Launcher.Execute("click VictoryScreen"); return Launcher.ScreenText().Contains("RewardPopup"); }, 30f));
		// A tank loot shows the tank alone: the scroll's parts sit in the container the popup hides.
		UnityEngine.Object.FindObjectOfType<RewardPopUp>().SetRewardData(new VO_BattleRewards { Entities = new[] { Unit("TANK_STRIKER").Id } });
		Assert.True(Shows("NameText: \"Striker\""), Launcher.ScreenText());
		Assert.DoesNotContain("ScrollLoot", Launcher.ScreenText());
		Launcher.Execute("click OkButton");
		Assert.True(Shows("HomeButton"));
		Launcher.Execute("click HomeButton");
		Assert.True(Shows("<screen Home>"));
		Launcher.Execute("click AutoManualButton");
	}

	[Fact]
	public void ManualTurnsTakeTheChosenSkillOnTheTappedEnemyAndTheChosenMove()
	{
		Deploy();
		// Deployment marks each unit's tile; a finger held on the striker highlights its tile and shows its zone's hint.
		Assert.True(Until(() => Overlay("Occupied", 3, 2) && Overlay("Empty", 1, 2)));
		Finger(3, 2, TouchPhase.Began);
		Assert.True(Until(() => Overlay("Highlighted", 3, 2) && Launcher.ScreenText().Contains("Positional advantage")));
		Finger(3, 2, TouchPhase.Ended);
		Assert.True(Until(() => !Launcher.ScreenText().Contains("Positional advantage")));
		Launcher.Execute("drag 3 2 1 2");
		Fight();
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<GameObject>(), go => go.name.StartsWith("Deployment Overlay"));
		Assert.True(Shows("Main Gun"));
		EntityState striker = Unit("TANK_STRIKER"), scout = Unit("Enemy_0_0");
		Assert.Equal(striker.Id, Game.CurrentEntityId);
		Assert.Equal((1, 2), (striker.Position.X, striker.Position.Z));

		// A tap on an ally is no target for the gun: the turn still waits.
		Launcher.Execute("click Main Gun");
		Launcher.Execute("tap 3 3");
		Launcher.Execute("wait 2");
		Assert.Equal(striker.Id, Game.CurrentEntityId);
		Launcher.Execute("tap " + scout.Position.X + " " + scout.Position.Z);
		Assert.True(Until(() => scout.CurrentHealth < scout.MaxHealth, 30f));

		// The medic's turn: its skills shown (the first one already chosen), then Move is chosen instead.
		Assert.True(Shows("\"Repair\"", 60f));
		EntityState mover = Unit("TANK_MEDIC");
		Assert.Equal(mover.Id, Game.CurrentEntityId);
		Launcher.Execute("click Move");
		Launcher.Execute("tap 1 4");
		Assert.True(Until(() => mover.Position.X == 1 && mover.Position.Z == 4, 30f));
	}

	[Fact]
	public void PauseStopsTheTurnsAndSpeedCycles()
	{
		Deploy();
		Fight();
		Launcher.Execute("click AutoManualButton");
		Launcher.Execute("click PlayPauseButton");
		int action = Game.CurrentAction;
		Launcher.Execute("wait 5");
		Assert.True(StateObjectInGame.IsPaused);
		Assert.Equal(action, Game.CurrentAction);
		Launcher.Execute("click PlayPauseButton");
		Assert.True(Until(() => Game.CurrentAction > action, 30f));
		for (int i = 0; i < 3; i++)
		{
			int speed = StateObjectInGame.SpeedScale % 3 + 1;
			Launcher.Execute("click SpeedToggleButton");
			Assert.Contains("SpeedText: \"x" + speed + "\"", Launcher.ScreenText());
		}
		Launcher.Execute("click AutoManualButton");
	}

	[Fact]
	public void ForfeitIsADefeatAndReplayRestoresTheLastLayout()
	{
		Deploy();
		Launcher.Execute("drag 3 2 1 2");
		Fight();
		Forfeit();
		Assert.True(Shows("\"Defeat\""));
		Assert.Equal(Team.Enemy, Game.Winner);
		Assert.False(GameData.Player.GetLevelProgressData(Level).Won);

		Assert.True(Until(() => { Launcher.Execute("click VictoryScreen"); return Launcher.ScreenText().Contains("ReplayButton"); }, 30f));
		Launcher.Execute("click ReplayButton");
		Assert.True(Until(() => Game.Initialized && Launcher.ScreenText().Contains("\"Confirm\"")));
		EntityState striker = Unit("TANK_STRIKER");
		Assert.Equal((1, 2), (striker.Position.X, striker.Position.Z));
	}

	[Fact]
	public void GivingUpAfterAFailedResultReturnsHome()
	{
		Deploy();
		Fight();
		GameData.Player.CurrentLevel = "NO_SUCH_LEVEL";
		Forfeit();
		Assert.True(Shows("Give up"));
		Launcher.Execute("click Give up");
		Assert.True(Shows("<screen Home>"));
		Assert.False(Game.Initialized);
	}

	[Fact]
	public void AFailedResultOffersRetryWhichSendsItAgain()
	{
		Deploy();
		Fight();
		// A level the server does not know makes it refuse the result.
		GameData.Player.CurrentLevel = "NO_SUCH_LEVEL";
		Forfeit();
		Assert.True(Shows("Give up"));
		GameData.Player.CurrentLevel = Level;
		Launcher.Execute("click Retry");
		Assert.True(Shows("\"Defeat\""));
	}
}
