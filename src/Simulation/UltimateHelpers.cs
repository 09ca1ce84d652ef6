/*
 * Converts a team's current mana into whole mana segments; integer division drops any partial
 * segment.
 */
namespace Simulation
{
	class UltimateHelpers
	{
		// =======================================================================
		public static int GetAvailableManaPoints(TeamState teamState)
		{
			return teamState._currentManaPoints / Constants.ManaPointPerManaSegment;
		}
	}
}
