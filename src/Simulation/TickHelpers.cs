/*
 * Advances a battle by one tick in two halves that share state through CurrentEntityId, so Tick2
 * must follow Tick1 on the same state, as Tick does. Tick1 jumps time forward by the smallest
 * living skill bar, adds mana, lowers all bars and starts the turn of the entity that reached
 * zero. Tick2 runs that entity's action, then checks for a win, a loss or a room change.
 */
using System;
using System.Collections.Generic;

namespace Simulation
{
	public class TickHelpers
	{
		public static void Tick(GameState state, List<Action> actions = null, List<Consequence> consequences = null)
		{
			Tick1(state, actions, consequences);
			Tick2(state, actions, consequences);
		}

		public static void Tick1(GameState state, List<Action> actions = null, List<Consequence> consequences = null)
		{
			ClearGameStateTempData(state);

			ActionStruct currentAction;
			// A forfeited current player action ends the game as an enemy win before any time
			// passes; Tick2 repeats this check, so it also applies when Tick2 is called on its
			// own.
			if (state.PlayerActions.TryGetValue(state.CurrentAction, out currentAction) && currentAction.Type == Action.Type.Forfeit)
			{
				state.GameOver = true;
				state.Winner = Team.Enemy;
				return;
			}
			// The step is computed before bars are lowered so the lowest living bar lands exactly
			// on zero; e.g. bars 30, 50 and 80 become 0, 20 and 50.
			int tickStep = CalculateTickStep(state);
			RegainMana(state, tickStep, consequences);
			ReduceAttackBars(state, tickStep, consequences);
			TurnHelpers.PerformNextTurn1(state, actions, consequences);
		}

		public static void Tick2(GameState state, List<Action> actions = null, List<Consequence> consequences = null)
		{
			ActionStruct currentAction;
			if (state.PlayerActions.TryGetValue(state.CurrentAction, out currentAction) && currentAction.Type == Action.Type.Forfeit)
			{
				state.GameOver = true;
				state.Winner = Team.Enemy;
				return;
			}
			TurnHelpers.PerformNextTurn2(state, actions, consequences);
			CheckWinConditions(state, consequences);
		}

		public static bool IsNextTickPlayer(GameState state)
		{
			bool isPlayerNext = false;
			int nextActionBar = int.MaxValue;
			foreach (EntityState[] entityTeam in state.ActiveEntityState)
			{
				foreach (EntityState entityState in entityTeam)
				{
					if (EntityHelpers.IsAlive(entityState) && entityState.SkillBar < nextActionBar)
					{
						nextActionBar = entityState.SkillBar;
					}
				}
			}
			EntityState currentEntityState = EntityHelpers.GetEntityState(state, state.CurrentEntityId);
			// The result depends only on the current entity's team, and is false when
			// GetEntityState returns null.
			if (currentEntityState != null) 				isPlayerNext = currentEntityState.Team == Team.Player;
			return isPlayerNext;
		}

		public static int CalculateTickStep(GameState state)
		{
			int lowestSkillBar = int.MaxValue;
			bool foundEntity = false;

			foreach (EntityState[] entityTeam in state.ActiveEntityState)
			{
				foreach (EntityState entityState in entityTeam)
				{
					if (EntityHelpers.IsAlive(entityState))
					{
						if (entityState.SkillBar < lowestSkillBar)
						{
							lowestSkillBar = entityState.SkillBar;
							foundEntity = true;
						}
					}
				}
			}

			if (!foundEntity)
			{
				// With no living entity the step is 0, so neither time nor mana advances.
				lowestSkillBar = 0;
			}

			return lowestSkillBar;
		}

		static void ReduceAttackBars(GameState state, int tickLength, List<Consequence> consequences)
		{
			foreach (EntityState[] entityTeam in state.ActiveEntityState)
			{
				foreach (EntityState entityState in entityTeam)
				{
					// Bars of dead entities are lowered too, and every bar is floored at 0.
					entityState.SkillBar = Math.Max(entityState.SkillBar - tickLength, 0);
				}
			}

			state.TotalTickCount += tickLength;
			ConsequenceHelpers.CreateConsequence_SetCurrentTick(consequences, string.Empty, Consequence.Context.PreAction, -1, -1, state.TotalTickCount);
		}

		static void RegainMana(GameState state, int tickLength, List<Consequence> consequences)
		{
			for (int i = 0; i < state.TeamState.Length; ++i)
			{
				// Mana grows by rate times step, capped at 10000000; e.g. 500 plus 20 times 30
				// gives 1100.
				state.TeamState[i]._currentManaPoints = Math.Min(state.TeamState[i]._currentManaPoints + (state.TeamState[i]._manaRechargeRate * tickLength), 10000000);
				// The array index is cast to Team, so TeamState entries must follow the Team enum
				// order.
				ConsequenceHelpers.CreateConsequence_UpdateCommandBar(consequences, Consequence.Context.PreAction, -1, -1, (Team)i, state.TeamState[i]._currentManaPoints);
			}
		}

		static void CheckWinConditions(GameState state, List<Consequence> consequences = null)
		{
			bool hasEnemyAlive = false;
			bool hasPlayerAlive = false;

			List<EntityState> entitiesOnTeam = EntityHelpers.GetAllEntitiesOfTeam(state, Team.Enemy);
			foreach (EntityState entityState in entitiesOnTeam)
			{
				if (EntityHelpers.IsAlive(entityState)) { hasEnemyAlive = true; break; }
			}
			List<EntityState> playerEntities = EntityHelpers.GetAllEntitiesOfTeam(state, Team.Player);
			foreach (EntityState entityState in playerEntities)
			{
				if (EntityHelpers.IsAlive(entityState)) { hasPlayerAlive = true; break; }
			}
			// Player defeat is tested first, so if both sides are wiped out the enemy wins.
			if (!hasPlayerAlive)
			{
				state.GameOver = true;
				state.Winner = Team.Enemy;
			}
			else if (!hasEnemyAlive)
			{
				// Clearing a room that is not the last loads the next one and keeps the game
				// going, yet Winner is still set to Player.
				state.GameOver = state.IsLastRoom();
				if (!state.GameOver)
				{
					InitializationHelpers.InitializeNextRoom(state);
					LevelData levelData = GameData.Content.GetData<LevelData>(state.LevelKey);
					if (levelData != null)
					{
						// The room number is sent as CurrentRoomIndex + 1 together with the room
						// count, and only when the level data is found.
						ConsequenceHelpers.CreateConsequence_ChangeRoom(consequences, Consequence.Context.PostAction, -1, -1, levelData.Name, state.CurrentRoomIndex + 1, state.EnemyRooms.Length);
					}
				}
				state.Winner = Team.Player;
			}
		}

		static void ClearGameStateTempData(GameState state)
		{
			// Reset at the start of every tick so that Tick2 acts only for an entity
			// PerformNextTurn1 picked during this tick.
			state.CurrentEntityId = "<none>";
		}
	}
}
