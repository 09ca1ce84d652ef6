using System.Collections.Generic;
using Simulation;

namespace Simulation
{
	public class TurnHelpers
	{
		/// <summary>
		/// Only one ready unit acts per step. Others still at 0 act on later steps, where the step
		/// size is 0, so no time passes.
		/// </summary>
		public static void PerformNextTurn1(GameState state, List<Action> actions, List<Consequence> consequences)
		{
			List<EntityState> entityStates = new List<EntityState>();
			// Begin Turn and move all non-attacking entities first
			foreach (EntityState[] entityTeam in state.ActiveEntityState)
			{
				foreach (EntityState entityState in entityTeam)
				{
					if (entityState.SkillBar <= 0 && EntityHelpers.IsAlive(entityState))
					{
						entityStates.Add(entityState);
					}
				}
			}

			// Fastest unit first; see EntityStateSpeedCompare for ties.
			entityStates.Sort(new EntityStateSpeedCompare());
			if (entityStates.Count > 0)
			{
				TurnHelpers.PerformSingleTurn1(state, entityStates[0], consequences);
				// Set even when the unit dies from periodic effects. PerformNextTurn2 checks
				// IsAlive, so a dead unit does not act.
				state.CurrentEntityId = entityStates[0].Id;
			}
		}

		/// <summary>
		/// Second half of the turn: the unit picked in PerformNextTurn1 chooses and carries out its
		/// action.
		/// </summary>
		public static void PerformNextTurn2(GameState state, List<Action> actions, List<Consequence> consequences)
		{
			EntityState entityState = EntityHelpers.GetEntityState(state, state.CurrentEntityId);
			if (entityState != null)
			{
				if (EntityHelpers.IsAlive(entityState))
				{
					TurnHelpers.PerformSingleTurn2(state, entityState, actions, consequences);
				}
			}
		}

		static void PerformSingleTurn1(GameState state, EntityState entityState, List<Consequence> consequences)
		{
			// Begin of Turn effects
			ConsequenceHelpers.CreateConsequence_StartTurn(consequences, entityState.Id, Consequence.Context.PreAction, -1, -1);

			// Reduce timers
			SkillHelpers.ReduceSkillCooldowns(entityState);

			// Trigger any Heal-Over-Time or Damage-Over-Time skills that have a periodic effect
			BuffHelpers.TriggerPeriodicBuffs(entityState, consequences);

			// Handle this on End of Turn so that everyone gets their actions in and just die on next loop
			if (!EntityHelpers.IsAlive(entityState))
			{
				CombatHelpers.ExecuteDeath(state, entityState, Consequence.Context.PreAction, -1, -1, consequences);
				return;
			}
		}

		/// <summary>
		/// Buff durations tick down before the action is chosen, so an expiring buff does not
		/// affect this choice.
		/// </summary>
		static void PerformSingleTurn2(GameState state, EntityState entityState, List<Action> actions, List<Consequence> consequences)
		{
			// SKILLS THAT CAN BE CAST THIS ROUND SHOULD BE HANDLED HERE
			// Reduce buff duration
			BuffHelpers.ReduceBuffDuration(entityState, Consequence.Context.PreAction, -1, -1, consequences);

			// Do Entity AI to choose what to do on YOUR TURN
			Action action = ActionHelpers.ChooseNextAction(state, entityState, consequences);
			ActionHelpers.ExecuteAction(state, entityState, action, consequences);
			// Recording actions is optional; a null list skips it.
			if (actions != null) {actions.Add(action);}

			// Remove buffs at the end of any cast (indeterminite duration)
			BuffHelpers.RemoveCompletedBuffs(state, entityState, Consequence.Context.PostAction, -1, -1, consequences);
		}
	}
}
