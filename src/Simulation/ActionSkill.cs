/*
 * Represents casting a skill, naming the skill, a target entity and target grid coordinates, with
 * "<None>" and -1 as the unset values that Clear restores.
 */
namespace Simulation
{
	public class ActionSkill : Action
	{
		// =======================================================================
		// Constructors/Destructors
		// =======================================================================
		public ActionSkill()
		{
			type = Type.Skill;
		}

		// =======================================================================
		// Variables
		// =======================================================================
		public string SkillId = "<None>";
		public string TargetId = "<None>";
		public int TargetX = -1;
		public int TargetZ = -1;

		// =======================================================================
		// Functions
		// =======================================================================
		public override void Clear()
		{
			// The type becomes None through the base call.
			base.Clear();
			SkillId = "<None>";
			TargetId = "<None>";
			TargetX = -1;
			TargetZ = -1;
		}

		public override string ToString()
		{
			// The debug text shows only the skill and the target entity; TargetX and TargetZ are
			// left out.
			return string.Format("Entity: {0} - Skill: {1} - Target: {2}", entityId, SkillId, TargetId);
		}
	}
}
