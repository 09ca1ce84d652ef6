using System;
using System.IO;
using System.Linq;
using Simulation;
using UnityEngine;
using Xunit;
using static TestData;

/// <summary>
/// Tutorials, cheats and debug, the skill test scene and the simulation harness, run from the start as a player runs them.
/// </summary>
public class ToolsTests
{
	static string ToHome(bool intro = false)
	{
		string data = TestData.NewDataFolder();
		GameSparks.Core.GameServer.NewPlayersPlayIntro = intro;
		try
		{
			TestData.Boot(data);
			Assert.True(Shows("LegalPopup"));
			Launcher.Execute("click AcceptButton");
			Assert.True(Shows("Touch to start"));
		}
		finally
		{
			GameSparks.Core.GameServer.NewPlayersPlayIntro = false;
		}
		// No wait follows the touch, because the intro case never reaches Home; callers wait for
		// what they expect.
		Launcher.Execute("touch");
		return data;
	}

	[Fact]
	public void HomeTutorialShowsTextAndArrowAndTouchProgressesItOnTheServer()
	{
		ToHome();
		Assert.True(Shows("TutorialArrow: <tutorial widget>"));
		string home = Launcher.ScreenText();
		Assert.Contains("OverlayGroup: <tutorial overlay>", home);
		Assert.Contains("Welcome! Start the campaign here.", home);

		Launcher.Execute("touch");
		// The ?. keeps the predicate false until the server has any progress for this tutorial.
		Assert.True(Until(() => GameData.Player.GetTutorialProgress("TUTORIAL_HOME_01")?.Value == 0));
		Assert.True(Shows("Win battles to unlock new levels."));
		// The arrow belongs only to the first step and is gone on the second.
		Assert.DoesNotContain("TutorialArrow", Launcher.ScreenText());
	}

	[Fact]
	public void PlayerWithoutTheCombatTutorialGetsTheIntroBattle()
	{
		ToHome(true);
		Assert.True(Shows("Drag your tanks into place, then press confirm."));
		Assert.Equal("TUTORIAL_01", GameData.Player.CurrentLevel);
		Assert.DoesNotContain("<screen Home>", Launcher.ScreenText());
	}

	[Fact]
	public void CheatsReachTheServerAndChangePlayerData()
	{
		string data = ToHome();
		Assert.True(Shows("<screen Home>"));
		Launcher.Execute("click Cheats");
		Assert.True(Shows("<screen Cheat>"));
		// Counts are taken before the cheats so growth can be measured against them.
		int scrolls = GameData.Player.GetAllScrolls().Count, tanks = GameData.Player.GetAllEntityData().Count;

		Launcher.Execute("click CHEAT_AddScrolls");
		Launcher.Execute("click CHEAT_AddTank");
		Launcher.Execute("click CHEAT_MaxLevelAllCharacters");
		Assert.True(Until(() => GameData.Player.GetAllScrolls().Count > scrolls && GameData.Player.GetAllEntityData().Count == tanks + 1
			&& GameData.Player.GetAllEntityData().All(e => e.Level > 1)));
		Assert.Contains(GameData.Player.GetAllEntityData(), e => e.Key == "TANK_MEDIC" && e.Level > 1);

		// The client keeps its data after a reset (nothing listens for its reply); the next start loads the fresh account.
		string user = GameData.Player.GetAccountData().UID;
		Launcher.Execute("click CHEAT_ResetAccount");
		// This polls the server's record, because the client keeps its old data after the reset.
		Assert.True(Until(() => GameSparks.Core.GameServer.GetPlayer(user)["entities"].Count() == tanks));
		TestData.Boot(data);
		Assert.True(Until(() => GameData.Player.GetAllEntityData().Count == tanks));
		Assert.All(GameData.Player.GetAllEntityData(), e => Assert.Equal(1, e.Level));
	}

	[Fact]
	public void ThreeFingersOpenTheDebugPopupAndAnalysisIsWritten()
	{
		string data = ToHome();
		Assert.True(Shows("<screen Home>"));
		Launcher.Execute("touch 3");
		Assert.True(Shows("PopupDebug: <popup>"));
		Assert.Contains(GameData.Player.GetAccountData().DisplayName, Launcher.ScreenText());
		Launcher.Execute("key Escape");
		Assert.True(Until(() => !Launcher.ScreenText().Contains("PopupDebug")));

		Launcher.Execute("click Cheats");
		Launcher.Execute("click CHEAT_AnalyzeLevels");
		// Read right after the click with no wait, so the analysis is written within the command.
		string report = File.ReadAllText(Path.Combine(Application.temporaryCachePath, "LevelAnalysis", "Result.txt"));
		Assert.Contains("Level: TUTORIAL_01", report);
		Assert.Contains("Enemy: Enemy_0_0 -> 100", report);
	}

	[Fact]
	public void SkillTestSceneUsesASkillOfTheChosenTankAndDumpsTheCheck()
	{
		ToHome();
		Assert.True(Shows("<screen Home>"));
		Launcher.Execute("click Cheats");
		Launcher.Execute("click CHEAT_TestSkills");
		Assert.True(Shows("VerifyAllTanks"));
		Launcher.Execute("send SkillTestManager OnTankChanged 3");
		GameState game = ClientState.Instance.Game;
		// Six entities in all, across both teams, each the chosen TANK_STRIKER.
		Assert.Equal(6, game.ActiveEntityState.Sum(team => team.Length));
		Assert.All(game.ActiveEntityState.SelectMany(team => team), e => Assert.Equal("TANK_STRIKER", e.EntityKey));
		// The enemy on cell (5, 2) is the one the later "tap 5 2" aims the Main Gun at.
		EntityState target = game.ActiveEntityState[(int)Team.Enemy].First(e => e.Position.X == 5 && e.Position.Z == 2);

		Launcher.Execute("click Main Gun");
		Launcher.Execute("tap 5 2");
		// A drop below max health shows the skill reached that enemy.
		Assert.True(Until(() => target.CurrentHealth < target.MaxHealth));

		Launcher.Execute("click VerifyAllTanks");
		Assert.Contains("TANK_STRIKER", File.ReadAllText(Path.Combine(Application.temporaryCachePath, "TankVerification", "Result.txt")));
		Launcher.Execute("click Exit");
		Assert.True(Shows("<screen Cheat>"));
	}

	[Fact]
	public void TankTestDrivesItsTankBetweenTwoCells()
	{
		ToHome();
		Assert.True(Shows("<screen Home>"));
		Launcher.Execute("click Cheats");
		Launcher.Execute("click CHEAT_TestSkills");
		Assert.True(Shows("ToggleDriving"));
		Launcher.Execute("click ToggleDriving");
		Tank tank = UnityEngine.Object.FindObjectOfType<TankTest>().TankObject;
		Assert.True(Until(() =>
		{
			// The world position is converted to grid cells; the wait ends once the tank stands
			// still on cell (1, 2).
			GridVisualizationHelpers.GetGridPositionFromWorldPosition(tank.GetPosition(), out int x, out int z);
			return x == 1 && z == 2 && !tank.IsMoving();
		}));
	}

	[Fact]
	public void SimulationHarnessStepsItsSeededBattleOnSpace()
	{
		ToHome();
		Assert.True(Shows("<screen Home>"));
		Launcher.Execute("click Cheats");
		Launcher.Execute("click CHEAT_TestSkills");
		Assert.True(Shows("VerifyAllTanks"));
		var output = new StringWriter();
		TextWriter console = Console.Out;
		// No synchronized wrapper is used here, since nothing polls the buffer while both Space
		// steps run inside their commands.
		Console.SetOut(output);
		try
		{
			Launcher.Execute("key Space");
			Launcher.Execute("key Space");
		}
		finally
		{
			Console.SetOut(console);
		}
		string log = output.ToString();
		Assert.Contains("StartTurn\tId: One", log);
		Assert.Contains("StartTurn\tId: Two", log);
		Assert.Contains("MoveTo\tId: One", log);
		// Any "[error]" line in the steps fails the run.
		Assert.DoesNotContain("[error]", log);
	}
}
