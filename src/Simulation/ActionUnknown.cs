/*
 * Represents an action whose kind is not yet settled, keeping the Unknown tag from construction
 * until Clear, whose base call switches it to None.
 */
namespace Simulation
{
	public class ActionUnknown : Action
	{
		// =======================================================================
		// Constructors/Destructors
		// =======================================================================
		public ActionUnknown()
		{
			type = Type.Unknown;
		}

		// =======================================================================
		// Variables
		// =======================================================================

		// =======================================================================
		// Functions
		// =======================================================================
		public override void Clear()
		{
			base.Clear();
		}

		public override string ToString()
		{
			// Only the entity id is shown, because this kind has no other fields.
			return string.Format("Entity: {0} - Unknown action", entityId);
		}
	}
}
