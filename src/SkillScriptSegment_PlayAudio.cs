/*
 * A script segment that pairs an audio key with a duration. Load reads "key" and "duration", and
 * CreatePlaybackSegment passes them, with the acting entity's playback, to a
 * PlaybackSegment_PlayAudio that is appended to parent.
 */
using System.Collections.Generic;
using Prilalio.Json;

public class SkillScriptSegment_PlayAudio : SkillScriptSegment
{
    public override void CreatePlaybackSegment(string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences, int effectIdx, int hitIdx)
    {
        EntityPlayback owner = visualization.GetEntityPlayback( entityId );
        PlaybackSegment audioSegment = new PlaybackSegment_PlayAudio(visualization, owner, entityId, _audioKey, _duration);
        if ( audioSegment != null )
        {
            audioSegment.WaitMode = WaitMode;
            parent.AddSegment( audioSegment );
        }
    }

    public override void Load(JSONObject jsonObject, ref bool parsingError, ref string parsingErrorMessage)
    {
        JSONParserHelper.TryParseField( jsonObject, "key", ref _audioKey, ref parsingError, ref parsingErrorMessage );
        JSONParserHelper.TryParseField( jsonObject, "duration", ref _duration, ref parsingError, ref parsingErrorMessage );
    }

    private string _audioKey = string.Empty;
    /// <summary>
    /// Starts at 1, so a script that omits "duration" still gets a length of 1 unless the parser
    /// changes it.
    /// </summary>
    private float _duration = 1f;
}
