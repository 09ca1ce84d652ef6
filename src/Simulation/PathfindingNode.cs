using System.Collections.Generic;

namespace Simulation
{
    /// <summary>
    /// Holds per-tile A* bookkeeping; Clear resets it so the node counts as unvisited.
    /// </summary>
    public class PathfindingNode
    {
        public const int UnknownParent = -1;

        public int g; // g = cost from start to current node
        public int f; // f = cost from start to final node (factors in heuristics etc.)
        public int p; // what is the parent of this node (typically the node that put this node on the open list)
        public int lifo; // Last-in-First-Out rating

        public PathfindingNode()
        {
            Clear();
        }

        public void Clear()
        {
            g = int.MaxValue;
            f = int.MaxValue;
            p = UnknownParent;
            lifo = -1;
        }
    }

    public class PathfindingNodeCostComparer :IComparer<int>
    {
        PathfindingNode[] _nodeData;
        
        public PathfindingNodeCostComparer(PathfindingNode[] nodeData)
        {
            _nodeData = nodeData;
        }

        /// <summary>
        /// Orders nodes by lower f first; on a tie, the node with the higher lifo comes first.
        /// </summary>
        public int Compare(int i1, int i2)
        {
            // Subtracting two int.MaxValue f values gives 0, but int.MaxValue minus a negative
            // value would overflow.
            int compare = _nodeData[i1].f - _nodeData[i2].f;
            if (compare == 0)
            {
                // we want to do LIFO because it is estimated to find the goal faster most of the time
                return _nodeData[i2].lifo - _nodeData[i1].lifo;
            }
            return compare;
        }
    }
}
