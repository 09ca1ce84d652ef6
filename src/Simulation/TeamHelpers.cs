/*
 * Turns a skill's target-team setting into a concrete team relative to the caster, swapping sides
 * by index arithmetic.
 */
using Simulation;

namespace Simulation
{
    public class TeamHelpers
    {
        /// <summary>
        /// Adding one modulo two swaps indices, e.g. 0 becomes 1 and 1 becomes 0.
        /// </summary>
        public static Team GetOpposingTeam(Team team) { return (Team)(((int)team + 1) % 2); }

        public static Team GetTeamFromSkillTargetTeam(Team sourceTeam, SkillEffectTeam skillTargetTeam)
        {
            if(skillTargetTeam == SkillEffectTeam.Any)
                return Team.Both;
            if(skillTargetTeam == SkillEffectTeam.Friendly)
                return sourceTeam;
            if(skillTargetTeam == SkillEffectTeam.Opposing)
                return GetOpposingTeam(sourceTeam);

            // Unmatched settings fall through to None.
            return Team.None;
        }
    }
}
