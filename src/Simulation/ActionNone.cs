/*
 * Represents an entity choosing to do nothing on its turn; it adds no fields, so Clear and the
 * debug text only touch the inherited entity id.
 */
namespace Simulation
{
	public class ActionNone : Action
	{
		// =======================================================================
		// Constructors/Destructors
		// =======================================================================
		public ActionNone()
		{
			type = Type.None;
		}

		// =======================================================================
		// Variables
		// =======================================================================

		// =======================================================================
		// Functions
		// =======================================================================
		public override void Clear()
		{
			// There is nothing beyond the base fields to reset here.
			base.Clear();
		}

		public override string ToString()
		{
			return string.Format("Entity: {0} - Does nothing...", entityId);
		}
	}
}
