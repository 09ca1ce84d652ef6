/*
 * Handles grid movement: picking a random step to a neighbouring cell, applying a move action,
 * measuring distances, and keeping the shared Occupied grid and the entity's zone flags in step
 * whenever a position changes. SetPosition is the single place where occupancy and zone data are
 * updated, so every move should go through it.
 */
using System;
using System.Collections.Generic;

namespace Simulation
{
    public class MovementHelpers
    {
        /// <summary>
        /// Builds a move action one cell to the left of, ahead of, or to the right of the entity's
        /// facing, chosen by the state's Randomizer. This method itself checks neither bounds nor
        /// occupancy.
        /// </summary>
        public static ActionMove MoveToRandomTile(GameState state, EntityState entityState)
        {
            int posX = entityState.Position.X;
            int posZ = entityState.Position.Z;
            Direction dir = entityState.BodyDirection;

            // The random value modulo 3 picks an index: 0 is left, 1 is forward and 2 is right,
            // relative to BodyDirection.
            dir = new Direction[3]
            {
                DirectionHelpers.TransformDirection(dir, RelativeDirection.Left),
                DirectionHelpers.TransformDirection(dir, RelativeDirection.Forward),
                DirectionHelpers.TransformDirection(dir, RelativeDirection.Right)
            }[state.Random.NextInt()%3];

            Pos2d offset = DirectionHelpers.GetOffsetFromDirection(dir);

            int destPosX = posX + offset.X;
            int destPosZ = posZ + offset.Z;

            ActionMove moveAction = ActionHelpers.CreateAction<ActionMove>(state);
            moveAction.entityId = entityState.Id;
            moveAction.position.X = destPosX;
            moveAction.position.Z = destPosZ;

            return moveAction;
        }

        public static void ExecuteMove(GameState state, EntityState entityState, ActionMove action, List<Consequence> consequences)
        {
            // The grid is updated first, and then a MoveTo consequence is recorded with the
            // entity's current action cost.
            SetPosition(state, entityState, action.position.X, action.position.Z);

            ConsequenceHelpers.CreateConsequence_MoveTo(consequences, entityState.Id, Consequence.Context.Action, -1, -1, ActionHelpers.GetActionCost(entityState), action.position);
        }

        public static int GetDistanceToEntity(EntityState entity1, EntityState entity2)
        {
            return GetDistance(entity1.Position, entity2.Position);
        }

        public static int GetDistance(Pos2d p1, Pos2d p2)
        {
            return GetDistance(p1.X, p1.Z, p2.X, p2.Z);
        }

        public static bool CanMove(EntityState entityState)
        {
            return true;
        }

        /// <summary>
        /// Chebyshev distance: a diagonal step counts as 1. For example, (1,1) to (4,3) gives
        /// max(3,2) = 3.
        /// </summary>
        public static int GetDistance(int x1, int z1, int x2, int z2)
        {
            int diffX = x1 - x2;
            int diffZ = z1 - z2;
            int dist = Math.Max(Math.Abs(diffX), Math.Abs(diffZ));

            // ^ makes diagonals count as 1
            return dist;
        }

        /// <summary>
        /// Frees the old cell, moves the entity, marks the new cell, and then recomputes its zone
        /// and target zone flags for its team.
        /// </summary>
        public static void SetPosition(GameState state, EntityState entityState, int posX, int posZ, bool clearOld = true)
        {
            // The old cell is cleared only when it lies inside the level and clearOld is true.
            // Callers pass false when the old cell must stay marked.
            if (IsInsideLevel(state, entityState.Position.X, entityState.Position.Z))
            {
                if (clearOld)
                {
                    state.Occupied[entityState.Position.X, entityState.Position.Z] = false;
                }
            }

            entityState.SetPosition_Restricted(posX, posZ);

            // The cell marked here is the one read back from Position after
            // SetPosition_Restricted, and a cell outside the level is not marked.
            if (IsInsideLevel(state, entityState.Position.X, entityState.Position.Z))
            {
                state.Occupied[entityState.Position.X, entityState.Position.Z] = true;
            }

            //Set zone/targetZoneFlags after we have set the new position
            entityState._zone = GridHelpers.GetZoneFromPosition(state, entityState.Team, entityState.Position.X, entityState.Position.Z);
            entityState._targetZoneFlags = GridHelpers.GetTargetZoneFlagsFromPosition(state, entityState.Team, entityState.Position.X, entityState.Position.Z);
        }

        /// <summary>
        /// Cells run from 0 to Size minus 1 on each axis; for example, with SizeX 8, x = 7 is
        /// inside the level and x = 8 is outside.
        /// </summary>
        public static bool IsInsideLevel(GameState state, int posX, int posZ)
        {
            return !(posX < 0 || posX >= state.SizeX || posZ < 0 || posZ >= state.SizeZ);
        }
    }
}
