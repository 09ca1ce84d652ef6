/*
 * Represents a move order for one entity toward a grid position, which Clear resets to the -1, -1
 * sentinel.
 */
namespace Simulation
{
	public class ActionMove : Action
	{
		// =======================================================================
		// Constructors/Destructors
		// =======================================================================
		public ActionMove()
		{
			type = Type.Move;
		}

		// =======================================================================
		// Variables
		// =======================================================================
		public Pos2d position = new Pos2d();

		// =======================================================================
		// Functions
		// =======================================================================
		public override void Clear()
		{
			// The base call sets the type to None, so a cleared move no longer reports Move until
			// it is reassigned.
			base.Clear();
			position.X = -1;
			position.Z = -1;
		}

		public override string ToString()
		{
			return string.Format("Entity: {0} - MoveTo: {1}", entityId, position);
		}
	}
}
