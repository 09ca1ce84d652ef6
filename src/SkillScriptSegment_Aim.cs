/*
 * Two segment types that address a gun by index. Aim builds a PlaybackSegment_Aim from the acting
 * entity, the target id and the gun index. Attack builds a PlaybackSegment_Shoot from the acting
 * entity and the gun index. Both read only a "gun" field, which defaults to 0, and copy the wait
 * mode before appending to parent.
 */
using System.Collections.Generic;
using Prilalio.Json;

public class SkillScriptSegment_Aim : SkillScriptSegment
{
    public override void CreatePlaybackSegment(string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences, int effectIdx, int hitIdx)
    {
        // The entity's playback is looked up by id from the visualization, so the owner and id
        // passed on refer to the same entity.
        EntityPlayback owner = visualization.GetEntityPlayback( entityId );

        PlaybackSegment aimSegment = new PlaybackSegment_Aim( visualization, owner, entityId, targetId, _gunIdx );
        if ( aimSegment != null )
        {
            aimSegment.WaitMode = WaitMode;
            parent.AddSegment( aimSegment );
        }
    }

    public override void Load(JSONObject jsonObject, ref bool parsingError, ref string parsingErrorMessage)
    {
        JSONParserHelper.TryParseField( jsonObject, "gun", ref _gunIdx, ref parsingError, ref parsingErrorMessage );
    }

    private int _gunIdx;
}

public class SkillScriptSegment_Attack : SkillScriptSegment
{
    public override void CreatePlaybackSegment(string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences, int effectIdx, int hitIdx)
    {
        EntityPlayback owner = visualization.GetEntityPlayback( entityId );

        // Unlike Aim, the shoot segment takes no target; the coordinates, consequences and indices
        // passed in are unused.
        PlaybackSegment shootSegment = new PlaybackSegment_Shoot( visualization, owner, _gunIdx );
        if ( shootSegment != null )
        {
            shootSegment.WaitMode = WaitMode;
            parent.AddSegment( shootSegment );
        }
    }

    public override void Load(JSONObject jsonObject, ref bool parsingError, ref string parsingErrorMessage)
    {
        JSONParserHelper.TryParseField( jsonObject, "gun", ref _gunIdx, ref parsingError, ref parsingErrorMessage );
    }

    private int _gunIdx;
}
