/*
 * A script segment that appends a PlaybackSegment_Delay using the "delay" value read in Load; the
 * field starts at 0.
 */
using System.Collections.Generic;
using Prilalio.Json;

public class SkillScriptSegment_Delay : SkillScriptSegment
{
    public override void CreatePlaybackSegment(string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences, int effectIdx, int hitIdx)
    {
        // Uses only the loaded delay; the entity, target and consequence arguments are ignored.
        PlaybackSegment delaySegment = new PlaybackSegment_Delay(_delay);
        if ( delaySegment != null )
        {
            delaySegment.WaitMode = WaitMode;
            parent.AddSegment( delaySegment );
        }
    }

    public override void Load(JSONObject jsonObject, ref bool parsingError, ref string parsingErrorMessage)
    {
        JSONParserHelper.TryParseField( jsonObject, "delay", ref _delay, ref parsingError, ref parsingErrorMessage );
    }

    private float _delay;
}
