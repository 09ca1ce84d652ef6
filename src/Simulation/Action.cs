/*
 * Defines the common base for actions, carrying the kind, the acting entity id and an action
 * number, with a type tag that subclass constructors overwrite.
 */
using Simulation;

namespace Simulation
{
	public abstract class Action
	{
		// =======================================================================
		// Constants/Structs/Interfaces/etc
		// =======================================================================
		public enum Type
		{
			None,
			Move,
			Skill,
			Forfeit,

			// Short-lived transitionary action
			Unknown
		}

		// =======================================================================
		// Variables
		// =======================================================================
		public Type type = Type.Unknown;
		public string entityId = "<None>";
		public int actionId = -1;

		// =======================================================================
		// Functions
		// =======================================================================
		public virtual void Clear()
		{
			// Clear sets the type to None rather than back to Unknown, and leaves actionId as it
			// was.
			type = Type.None;
			entityId = "<None>";
		}
	}
}
