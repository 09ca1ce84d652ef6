using System.Collections.Generic;
using Simulation;
using UnityEngine;

namespace Simulation
{
    /// <summary>
    /// Static A* helpers over the flattened SizeX by SizeZ grid in GameState. Both searches reuse
    /// the state's OpenSet, ClosedSet and NodeData, so only one search can run on a given state at
    /// a time.
    /// </summary>
    public class PathfindingHelpers
    {
        // Old pathfinding alg

        public static bool GetPath_OLD(GameState state, Pos2d from, Pos2d to, int minDistance, int maxDistance)
        {
            // Returns false without searching when the distance already lies inside [minDistance,
            // maxDistance]. A true result leaves the route in state.Path.
            int distance = MovementHelpers.GetDistance(from, to);

            // Determine if wanted destination is too close or far away.
            int heuristicSign = 1;
            if(distance < minDistance)
            {
                // The higher the negative number, the less it wants to backtrack and move in a straight line toward the target.
                // If we want to force it to backtrack, then the heuristic must penalize moving toward the target (= negative).
                heuristicSign = -1;
            }
            else if(distance <= maxDistance)
            {
                return false;	// Already close enough.
            }

            // Beyond maxDistance the sign stays 1, so the heuristic pulls toward the target. Below
            // minDistance it is -1, which rewards tiles farther from the target.
            return FindPath_OLD(state, from, to, minDistance, maxDistance, heuristicSign);
        }

        // New simple pathfinding (with any-point-to-any-point support for dealigned roundings)

        public static bool GetPath(GameState state, Pos2d from, Pos2d to, List<Pos2d> path, List<Pos2d> excludedTiles = null)
        {
            // Fills the caller's list rather than state.Path, so no pooled Pos2d objects are used
            // and the caller owns the result.
            return FindPath(state, from, to, path, excludedTiles);
        }

        public static bool IsTileOccupied(GameState state, Pos2d position)
        {
            // Indexed as [X, Z]. The position must be inside the level, or the array access
            // throws.
            return state.Occupied[position.X, position.Z];
        }

        #region PATHFINDING

        /// <summary>
        /// The four orthogonal neighbors come first, then the four diagonals. The three arrays are
        /// read by the same index, so they must keep the same length and order.
        /// </summary>
        private static int[] NeighborOffsetX = new int[] { -1,  0, 1, 0, -1, -1, 1, 1 };
        private static int[] NeighborOffsetZ = new int[] {  0, -1, 0, 1, -1,  1, -1, 1 };
        /// <summary>
        /// Orthogonal steps cost 2 and diagonal steps cost 3. A diagonal (3) is therefore cheaper
        /// than the two orthogonal steps it replaces (4), but dearer than a single one.
        /// </summary>
        private static int[] NeighborCost    = new int[] {  2,  2, 2, 2,  3,  3,  3, 3 };

        // Flattened index
        private static int GetIndexFromPosition(int sizeX, int sizeZ, int posX, int posZ) { return posX + posZ*sizeX; }

        /// <summary>
        /// Inverse of GetIndexFromPosition. For example, with sizeX 10, index 23 gives x 3, z 2.
        /// sizeZ is not used.
        /// </summary>
        private static void GetPositionFromIndex(int sizeX, int sizeZ, int idx, out int posX, out int posZ)
        {
            posZ = idx/sizeX;
            posX = idx%sizeX;
        }

        // A* Pathfinding.
        private static bool FindPath(GameState state, Pos2d from, Pos2d to, List<Pos2d> path, List<Pos2d> excludedTiles)
        {
            // Every shared container is reset first because it lives on GameState and keeps data
            // from the previous search.
            state.OpenSet.Clear();
            state.ClosedSet.Clear();
            path.Clear();

            // if used from pools
            for(int i = 0; i < state.NodeData.Length; i++)
                state.NodeData[i].Clear();

            // Flattened indices
            int startIdx = GetIndexFromPosition(state.SizeX, state.SizeZ, from.X, from.Z);
            int goalIdx = GetIndexFromPosition(state.SizeX, state.SizeZ, to.X, to.Z);

            int orderCheck = 0;		// to ensure that depth first happens for tiles with same f and g score
            state.OpenSet.Add(startIdx);
            state.NodeData[startIdx].lifo = orderCheck++;
            state.NodeData[startIdx].g = 0;
            state.NodeData[startIdx].f = HeuristicCostEstimate(startIdx, goalIdx, state.SizeX, state.SizeZ);

            while(state.OpenSet.Count > 0)
            {
                // OpenSet is re-sorted after every expansion, so index 0 is always the current
                // best candidate.
                int cIdx = state.OpenSet[0];	// Node with lowest F index in OpenSet
                if(IsAcceptableGoal(cIdx, goalIdx))
                {
                    return ReconstructPath(cIdx, startIdx, state.SizeX, state.SizeZ, state.NodeData, path);	// Done
                }

                state.OpenSet.Remove(cIdx);
                state.ClosedSet.Add(cIdx);			// check this to make sure only 1 trip through *this* node

                int cX, cZ;
                GetPositionFromIndex(state.SizeX, state.SizeZ, cIdx, out cX, out cZ);

                // For each of the current nodes 8-neighbors
                for(int i = 0; i < NeighborOffsetX.Length; i++)
                {
                    int nX = cX + NeighborOffsetX[i];
                    int nZ = cZ + NeighborOffsetZ[i];
                    int nIdx = GetIndexFromPosition(state.SizeX, state.SizeZ, nX, nZ);
                    int moveCost = NeighborCost[i];		// Additional path cost of diagonals

                    // Ignore if already evaluated.
                    if(state.ClosedSet.Contains(nIdx))
                    {
                        continue;
                    }

                    // Ignore if outside level
                    if(!MovementHelpers.IsInsideLevel(state, nX, nZ))
                    {
                        continue;
                    }

                    // Ignore if occupied
                    if((state.Occupied[nX, nZ] && goalIdx != nIdx) || PositionInExcludedTilesList(nX, nZ, excludedTiles))
                    {
                        continue;
                    }

                    // The goal tile itself may be occupied and still entered. Every other occupied
                    // or excluded tile was skipped above.
                    if(!state.OpenSet.Contains(nIdx))
                    {
                        state.OpenSet.Add(nIdx);
                        state.NodeData[nIdx].lifo = orderCheck++;
                    }

                    // The g score is the length of the path from the start node to this node.
                    int tentativeG = state.NodeData[cIdx].g + moveCost;

                    // This is not a better path.
                    if(tentativeG >= state.NodeData[nIdx].g)
                    {
                        continue;
                    }

                    // This is the best path so far... record it.
                    state.NodeData[nIdx].p = cIdx;
                    state.NodeData[nIdx].g = tentativeG;

                    // The f score is the estimated total distance from goal to start in the best path so far.
                    state.NodeData[nIdx].f = state.NodeData[nIdx].g + HeuristicCostEstimate(nIdx, goalIdx, state.SizeX, state.SizeZ);
                }

                // The whole list is sorted on every expansion, which costs O(n log n) per node on
                // large open sets.
                state.OpenSet.Sort(state.NodeComparer);	// Lowest weighted F scores first in list
            }

            // The open set ran out without reaching the goal, so the caller's path is left empty.
            return false;
        }

        private static bool PositionInExcludedTilesList(int x, int z, List<Pos2d> excludedTiles)
        {
            if(excludedTiles == null)
                return false;

            foreach(Pos2d pos in excludedTiles)
            {
                if(pos.X == x && pos.Z == z)
                    return true;
            }

            return false;
        }

        // A* Pathfinding.
        private static bool FindPath_OLD(GameState state, Pos2d from, Pos2d to, int minDistance, int maxDistance,
            int heuristicSign)
        {
            // Unlike FindPath, any tile within the distance band counts as the goal, occupied
            // tiles are never entered, and the result goes into state.Path using pooled Pos2d
            // objects.
            state.OpenSet.Clear();
            state.ClosedSet.Clear();
            state.Path.Clear();

            // if used from pools
            for(int i = 0; i < state.NodeData.Length; i++)
                state.NodeData[i].Clear();

            // Flattened indices
            int startIdx = GetIndexFromPosition(state.SizeX, state.SizeZ, from.X, from.Z);
            int goalIdx = GetIndexFromPosition(state.SizeX, state.SizeZ, to.X, to.Z);

            int orderCheck = 0;		// to ensure that depth first happens for tiles with same f and g score
            state.OpenSet.Add(startIdx);
            state.NodeData[startIdx].lifo = orderCheck++;
            state.NodeData[startIdx].g = 0;
            // With heuristicSign -1, f equals g minus the distance, so tiles farther from the
            // target sort first and the search moves away from a target that is too close.
            state.NodeData[startIdx].f = HeuristicCostEstimate_OLD(startIdx, goalIdx, heuristicSign, state.SizeX,
                state.SizeZ);

            while(state.OpenSet.Count > 0)
            {
                int cIdx = state.OpenSet[0];	// Node with lowest F index in OpenSet
                // Stops at the first expanded tile whose distance falls in the band.
                if(IsAcceptableGoal_OLD(cIdx, goalIdx, state.SizeX, state.SizeZ, minDistance, maxDistance))
                {
                    return ReconstructPath_OLD(state, cIdx, startIdx, state.SizeX, state.SizeZ,
                        state.NodeData);	// Done
                }

                state.OpenSet.Remove(cIdx);
                state.ClosedSet.Add(cIdx);			// check this to make sure only 1 trip through *this* node

                int cX, cZ;
                GetPositionFromIndex(state.SizeX, state.SizeZ, cIdx, out cX, out cZ);

                // For each of the current nodes 8-neighbors
                for(int i = 0; i < NeighborOffsetX.Length; i++)
                {
                    int nX = cX + NeighborOffsetX[i];
                    int nZ = cZ + NeighborOffsetZ[i];
                    int nIdx = GetIndexFromPosition(state.SizeX, state.SizeZ, nX, nZ);
                    int moveCost = NeighborCost[i];			// Additional path cost of diagonals

                    // Ignore if already evaluated.
                    if(state.ClosedSet.Contains(nIdx))
                    {
                        continue;
                    }

                    // Ignore if outside level
                    if(!MovementHelpers.IsInsideLevel(state, nX, nZ))
                    {
                        continue;
                    }

                    // Ignore if occupied. While it may get set at the end, 
                    // it is a really bad idea to have a path through entities, as then entities will go less straight down a lane
                    if(state.Occupied[nX, nZ])
                    {
                        continue;
                    }

                    if(!state.OpenSet.Contains(nIdx))
                    {
                        state.OpenSet.Add(nIdx);
                        state.NodeData[nIdx].lifo = orderCheck++;
                    }

                    // The g score is the length of the path from the start node to this node.
                    int tentativeG = state.NodeData[cIdx].g + moveCost;

                    // This is not a better path.
                    if(tentativeG >= state.NodeData[nIdx].g)
                    {
                        continue;
                    }

                    // This is the best path so far... record it.
                    state.NodeData[nIdx].p = cIdx;
                    state.NodeData[nIdx].g = tentativeG;

                    // The f score is the estimated total distance from goal to start in the best path so far.
                    state.NodeData[nIdx].f = state.NodeData[nIdx].g +
                                             HeuristicCostEstimate_OLD(nIdx, goalIdx, heuristicSign, state.SizeX,
                                                 state.SizeZ);
                }

                state.OpenSet.Sort(state.NodeComparer);	// Lowest weighted F scores first in list
            }

            return false;
        }

        /// <summary>
        /// The resulting path excludes the start tile and ends at the goal. For example, start to A
        /// to B gives [A, B]. A parent of -1 means the chain is broken, so the path is cleared and
        /// false returned.
        /// </summary>
        private static bool ReconstructPath(int goalIdx, int startIdx, int sizeX, int sizeZ, PathfindingNode[] nodeData, List<Pos2d> path)
        {
            path.Clear();
            int x, z;
            GetPositionFromIndex(sizeX, sizeZ, goalIdx, out x, out z);

            path.Add(new Pos2d(x, z));
            int parentIdx = nodeData[goalIdx].p;
            while(parentIdx != startIdx && goalIdx != startIdx)
            {
                GetPositionFromIndex(sizeX, sizeZ, parentIdx, out x, out z);
                path.Insert(0, new Pos2d(x, z));
                parentIdx = nodeData[parentIdx].p;
                if(parentIdx == -1)
                {
                    path.Clear();
                    return false;
                }
            }

            return true;
        }

        // Builds the path by walking back from the goal node to the start node via each node's parent.
        // Each parent is inserted at the front, so the resulting path runs from the first step to the goal.
        private static bool ReconstructPath_OLD(GameState state, int goalIdx, int startIdx, int sizeX, int sizeZ,
            PathfindingNode[] nodeData)
        {
            // Returns the previous path's pooled entries before the list is refilled.
            ClearPath(state);

            int x, z;
            GetPositionFromIndex(sizeX, sizeZ, goalIdx, out x, out z);
            // This is the goal, so we want the goal index in the clear text form of a x, z coordinate pair.
            Pos2d pos2d = state.Pos2dPool.Get();
            pos2d.X = x;
            pos2d.Z = z;
            state.Path.Add(pos2d);
            int parentIdx = nodeData[goalIdx].p;
            while(parentIdx != startIdx)
            {
                GetPositionFromIndex(sizeX, sizeZ, parentIdx, out x, out z);
                pos2d = state.Pos2dPool.Get();
                pos2d.X = x;
                pos2d.Z = z;
                state.Path.Insert(0, pos2d);
                parentIdx = nodeData[parentIdx].p;
                if(parentIdx == -1)
                {
                    ClearPath(state);
                    return false;
                }
            }

            return true;
        }

        // If it's heuristicSign == -1 then make sure we take the 'longest route'
        // source - start x,z index position
        // destination - goal x,z index position
        private static int HeuristicCostEstimate(int startIdx, int goalIdx, int sizeX, int sizeZ)
        {
            int distance = PathfindingHelpers.GetDistanceBetweenIndices(startIdx, goalIdx, sizeX, sizeZ);
            return distance;
        }

        private static int HeuristicCostEstimate_OLD(int startIdx, int goalIdx, int heuristicSign, int sizeX, int sizeZ)
        {
            // Changing the output of this (f-cost) changes the preference for nodes.
            int distance = PathfindingHelpers.GetDistanceBetweenIndices(startIdx, goalIdx, sizeX, sizeZ);
            int heuristic = distance*heuristicSign;
            return heuristic;
        }

        private static int GetDistanceBetweenIndices(int idx1, int idx2, int sizeX, int sizeZ)
        {
            int x1, z1;
            GetPositionFromIndex(sizeX, sizeZ, idx1, out x1, out z1);
            int x2, z2;
            GetPositionFromIndex(sizeX, sizeZ, idx2, out x2, out z2);
            return MovementHelpers.GetDistance(x1, z1, x2, z2);
        }

        // Check to see if the node we are examining is at the goal or not.
        private static bool IsAcceptableGoal(int idx, int targetIdx) { return idx == targetIdx; }

        private static bool IsAcceptableGoal_OLD(int idx, int targetIdx, int sizeX, int sizeZ, int minDistance,
            int maxDistance)
        {
            int distance = PathfindingHelpers.GetDistanceBetweenIndices(idx, targetIdx, sizeX, sizeZ);
            // Both bounds are inclusive. For example, min 1 and max 2 accept distances 1 and 2
            // only.
            return distance >= minDistance && distance <= maxDistance;
        }

        #endregion

        // MOVEMENT ON PATH

        //css -----------------------------------------------------------------------
        //css								ClearPath
        //css -----------------------------------------------------------------------
        public static void ClearPath(GameState state)
        {
            // Every Pos2d goes back to the pool before the clear, so no caller may hold entries of
            // state.Path after this call.
            foreach(Pos2d pos in state.Path)
                state.Pos2dPool.Release(pos);

            state.Path.Clear();
        }
    }
}
