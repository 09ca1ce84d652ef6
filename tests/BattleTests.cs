/*
 * Fights a full LEVEL_01_01 battle with three player units and no player actions, ticking until
 * the game is over. It then checks that a winner was set, that the losing team has no living units
 * and that damage was dealt along the way.
 */
using System.Collections.Generic;
using Simulation;
using Xunit;

public class BattleTests
{
	static GameState StartBattle(string level, params string[] units)
	{
		TestData.LoadContentAndPlayer();
		GameData.Player.CurrentLevel = level;
		GameData.Player.CurrentLevelUnits = units;
		GameState game = ClientState.Instance.Game;
		InitializationHelpers.InitializeGameStateFromPlayerData(game, 1234);
		return game;
	}

	[Fact]
	public void BattleFromContentIsFoughtToAWinner()
	{
		GameState game = StartBattle("LEVEL_01_01", "e1", "e2", "e3");
		// All three chosen units enter the battle alive.
		Assert.Equal(3, EntityHelpers.GetAllAliveEntitiesOfTeam(game, Team.Player).Count);
		Assert.NotEmpty(EntityHelpers.GetAllAliveEntitiesOfTeam(game, Team.Enemy));

		int ticks = 0;
		var consequences = new List<Consequence>();
		// The cap of 5000 ticks turns a battle that never ends into a failed assert instead of a
		// hang.
		while (!game.GameOver && ticks < 5000)
		{
			TickHelpers.Tick(game, new List<Action>(), consequences);
			ticks++;
		}

		Assert.True(game.GameOver);
		Assert.NotEqual(Team.None, game.Winner);
		// The losing team is whichever team did not win; a Team.None winner has already failed the
		// assert above.
		Team loser = game.Winner == Team.Player ? Team.Enemy : Team.Player;
		Assert.Empty(EntityHelpers.GetAllAliveEntitiesOfTeam(game, loser));
		Assert.Contains(consequences, c => c.ConsequenceType == Consequence.Type.TakeDamage);
	}
}
