/*
 * Chooses, builds, validates and executes entity actions. ChooseNextAction prefers queued player
 * input keyed by state.CurrentAction, falls back to a no-op for entities that cannot act, and
 * otherwise asks the AI. Every action made through CreateAction takes the current action counter
 * as its id and advances it. ExecuteAction charges a speed-scaled cost to the skill bar and emits
 * consequences before and after the move or skill runs.
 */
using System;
using System.Collections.Generic;

namespace Simulation
{
    public class ActionHelpers
    {
        public ActionHelpers()
        {

        }

        public static Action ChooseNextAction(GameState state, EntityState entityState, List<Consequence> consequences)
        {
            // Check if the player has input an action
            if (state.PlayerActions.TryGetValue(state.CurrentAction, out ActionStruct playerActionStruct))
            {
                // Player input for the current action id takes priority, even over the stun or
                // death check below.
                Action action = CreateActionFromPlayerInput(state, playerActionStruct);
                return action;
            }

            // Check if the entity can actually act. In the case that they are stunned or killed, they can not.
            bool canAct = EntityHelpers.CanEntityPerformAction(entityState);
            if (!canAct)
            {
                ActionNone actionNone = CreateAction<ActionNone>(state);
                actionNone.entityId = entityState.Id;
                return actionNone;
            }

            return AIHelpers.GetBestAction(state, entityState, consequences);
        }

        public static Action CreateActionFromPlayerInput(GameState state, ActionStruct actionStruct)
        {
            Action action = null;
            switch (actionStruct.Type)
            {
                case Action.Type.Move:
                    ActionMove actionMove = CreateAction<ActionMove>(state);
                    actionMove.position.X = actionStruct.TargetX;
                    actionMove.position.Z = actionStruct.TargetZ;
                    action = actionMove;
                    break;
                case Action.Type.Skill:
                    ActionSkill actionSkill = CreateAction<ActionSkill>(state);
                    actionSkill.SkillId = actionStruct.SkillId;
                    actionSkill.TargetId = actionStruct.TargetEntityId;
                    actionSkill.TargetX = actionStruct.TargetX;
                    actionSkill.TargetZ = actionStruct.TargetZ;
                    action = actionSkill;
                    break;
            }

            // This overwrites the id that CreateAction assigned with the player's own ActionId,
            // although the counter has already been advanced.
            action.actionId = actionStruct.ActionId;
            action.entityId = actionStruct.EntityId;
            action.type = actionStruct.Type;

            return action;
        }

        /// <summary>
        /// Each call advances state.CurrentAction, so the order of creation determines the ids.
        /// </summary>
        public static T CreateAction<T>(GameState state) where T : Action, new()
        {
            T action = new T();
            if (action != null)
            {
                action.actionId = state.CurrentAction;
            }
            state.CurrentAction++;
            return action;
        }

        public static ActionStruct CreatePlayerAction(GameState state, int currentTick, Dictionary<string, object> args)
        {
            // Reads fixed keys from args, so a missing key or a value of the wrong type throws
            // during the casts. ActionId is read from the counter without advancing it.
            return new ActionStruct
            {
                ActionId = state.CurrentAction,
                Type = (Action.Type)args["actionType"],
                EntityId = (string)args["entityId"],
                SkillId = (string)args["skillIdString"],
                TargetEntityId = (string)args["targetEntityIdString"],
                TargetX = (int)args["TargetXString"],
                TargetZ = (int)args["TargetZString"]
            };
        }

        public static void ExecuteAction(GameState state, EntityState entityState, Action action, List<Consequence> consequences)
        {
            // The cost comes from speed as it is before the action runs, and it is added to
            // SkillBar before any effects resolve.
            entityState.LastActionCost = GetActionCost(entityState);
            entityState.SkillBar += entityState.LastActionCost;

            ConsequenceHelpers.CreateConsequence_Action(consequences, entityState.Id, Consequence.Context.Action, -1, -1, action.type);

            int initialActionBarValue = state.TotalTickCount;
            // Both bar values are recorded so the trailing consequence can describe the bar's
            // change over the action's duration.
            int finalActionBarValue = state.TotalTickCount + entityState.SkillBar;
            int actionDuration = entityState.LastActionCost;

            switch (action.type)
            {
                case Action.Type.Move:
                    ActionMove actionMove = (ActionMove)action;

                    MovementHelpers.ExecuteMove(state, entityState, actionMove, consequences);
                    break;

                case Action.Type.Skill:
                    ActionSkill actionSkill = (ActionSkill)action;
                    SkillState skillState = SkillHelpers.GetSkillState(entityState, actionSkill.SkillId);
                    if(skillState != null)
                    {
                        SkillHelpers.ExecuteSkill(state, actionSkill, skillState, entityState, consequences);
                    }
                    break;

                case Action.Type.None:
                    break;
            }

            ConsequenceHelpers.CreateConsequence_ModifySkillBar(consequences, entityState.Id, Consequence.Context.PostAction, -1, -1, initialActionBarValue, finalActionBarValue, actionDuration);
        }

        public static int GetActionCost(EntityState entityState)
        {
            int speed = CombatHelpers.GetModifiedStat(entityState, Stat.SPD);

            return GetActionCostFromSpeed(speed, Constants.BaseLineActionCost);
        }

        public static int GetActionCostFromSpeed(int spd, int baselineCost)
        {
            // The cost falls as speed rises, with integer division. For example, the baseline of
            // 300 at speed 100 costs 300 * 100 / 100 = 300 ticks, while speed 150 costs 200.
            return (baselineCost * Constants.DefaultTicksPerSecond) / spd;
        }

        public static bool IsValidAction(GameState state, ActionStruct action)
        {
            // Moves always pass, and action types other than Move and Skill also fall through to
            // true.
            if (action.Type == Action.Type.Move)
            {
                return true;
            }
            else if (action.Type == Action.Type.Skill)
            {
                EntityState entityState = EntityHelpers.GetEntityState(state, action.EntityId);
                if (entityState == null)
                {
                    return false;
                }
                SkillState skillState = SkillHelpers.GetSkillState(entityState, action.SkillId);
                if (skillState == null)
                {
                    return false;
                }
                if (skillState.RemainingCooldown > 0)
                {
                    return false;
                }
                TeamState teamState = EntityHelpers.GetTeamState(state, entityState);
                if (teamState == null)
                {
                    return false;
                }
                // An ultimate additionally needs the team to have at least its ManaCost in
                // available mana.
                if (skillState.Type == SkillType.Ultimate)
                {
                    if (skillState.ManaCost > UltimateHelpers.GetAvailableManaPoints(teamState))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
