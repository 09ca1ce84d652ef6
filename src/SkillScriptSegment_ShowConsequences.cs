using System.Collections.Generic;
using Prilalio.Json;

public class SkillScriptSegment_ShowConsequences : SkillScriptSegment
{
    public override void CreatePlaybackSegment(string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences, int effectIdx, int hitIdx)
    {
        // The wait segment is appended first, so in parent's order it comes before the consequence
        // segments added for this effect and hit.
        PlaybackSegment segment = PlaybackFactory.CreateWaitForAllSegment();
        segment.WaitMode = WaitMode;
        parent.AddSegment( segment );

        PlaybackFactory_ActionSkill.AddStandardSkillConsequencesForHit( visualization, parent, consequences, effectIdx, hitIdx );
    }

    public override void Load(JSONObject jsonObject, ref bool parsingError, ref string parsingErrorMessage)
    {
        // nothing to load
    }
}
