/*
 * Builds a SkillScript from parsed JSON by walking down from the script to its effects and then to
 * their hits. Each level reads its own "sequence" array through the shared LoadSequence and
 * LoadSegment pair. One parsingError flag and message are passed by ref through every level, so a
 * problem anywhere leads to a single warning at the end that carries the script key. Loading never
 * stops early, and a script, possibly partial, is always returned.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Json;

public class SkillScriptLoader
{
    public static SkillScript Load(JSONObject jsonObject)
    {
        bool   parsingError = false;
        string parsingErrorMessage = string.Empty;
        
        SkillScript script = new SkillScript();
        
        // If "key" is absent the key stays empty, and SkillScriptManager then discards the script.
        JSONParserHelper.TryParseField( jsonObject, "key", ref script._key, ref parsingError, ref parsingErrorMessage );
        
        // A placeholder that TryGetChildObject replaces when the child exists; the branch runs
        // only when it returns true.
        JSONObject sequence = new JSONObject();
        if ( JSONParserHelper.TryGetChildObject( jsonObject, "sequence", ref sequence, ref parsingError, ref parsingErrorMessage ) )
        {
            LoadSequence( sequence, script.Segments, ref parsingError, ref parsingErrorMessage );
        }
        
        string effectModeStr = string.Empty;
        JSONParserHelper.TryParseField( jsonObject, "effectMode", ref effectModeStr, ref parsingError, ref parsingErrorMessage );
        // A missing or unknown "effectMode" ends up as Serial through the helper's fallback.
        script.EffectSequencingMode = SkillScriptHelpers.GetSequencingModeFromString( effectModeStr );
        
        JSONObject effects = new JSONObject();
        if ( JSONParserHelper.TryGetChildObject( jsonObject, "effects", ref effects, ref parsingError, ref parsingErrorMessage ) )
        {
            LoadEffects( effects, script, ref parsingError, ref parsingErrorMessage );
        }
        
        if ( parsingError )
        {
            // The script is still returned after this warning, so callers get whatever parsed
            // successfully.
            Debug.LogWarning(string.Format("{0} in skill script with key: {1}", parsingErrorMessage, script._key));
        }
        
        return script;
    }

    private static void LoadEffects( JSONObject effects, SkillScript skillScript, ref bool parsingError, ref string parsingErrorMessage )
    {
        // A non-array "effects" value is skipped silently, without setting parsingError here.
        if ( effects.IsArray )
        {
            foreach ( JSONObject effectObject in effects.list )
            {
                LoadEffect( effectObject, skillScript, ref parsingError, ref parsingErrorMessage );
            }
        }
    }

    private static void LoadEffect( JSONObject jsonObject, SkillScript skillScript, ref bool parsingError, ref string parsingErrorMessage )
    {
        SkillScript_Effect effectScript = new SkillScript_Effect();
        // The effect is attached before its fields are parsed, so it stays in the script even if
        // they fail, keeping index 0 and hitDelay 0.
        skillScript.AddSkillScriptEffect( effectScript );

        JSONParserHelper.TryParseField( jsonObject, "index", ref effectScript._effectIdx, ref parsingError, ref parsingErrorMessage );
        
        JSONObject sequence = new JSONObject();
        if ( JSONParserHelper.TryGetChildObject( jsonObject, "sequence", ref sequence, ref parsingError, ref parsingErrorMessage ) )
        {
            LoadSequence( sequence, effectScript.Segments, ref parsingError, ref parsingErrorMessage );
        }
        
        string hitModeStr = string.Empty;
        JSONParserHelper.TryParseField( jsonObject, "hitMode", ref hitModeStr, ref parsingError, ref parsingErrorMessage );
        effectScript.HitSequencingMode = SkillScriptHelpers.GetSequencingModeFromString( hitModeStr );
        
        // Read directly into the public field, so a missing value leaves the default of 0.
        JSONParserHelper.TryParseField( jsonObject, "hitDelay", ref effectScript._hitDelay, ref parsingError, ref parsingErrorMessage );
        
        JSONObject hits = new JSONObject();
        if ( JSONParserHelper.TryGetChildObject( jsonObject, "hits", ref hits, ref parsingError, ref parsingErrorMessage ) )
        {
            LoadHits( hits, effectScript, ref parsingError, ref parsingErrorMessage );
        }
    }

    private static void LoadHits( JSONObject hits, SkillScript_Effect effectScript, ref bool parsingError, ref string parsingErrorMessage )
    {
        if ( hits.IsArray )
        {
            foreach ( JSONObject hitObject in hits.list )
            {
                LoadHit( hitObject, effectScript, ref parsingError, ref parsingErrorMessage );
            }
        }
    }

    private static void LoadHit( JSONObject jsonObject, SkillScript_Effect effectScript, ref bool parsingError, ref string parsingErrorMessage )
    {
        SkillScript_Hit hitScript = new SkillScript_Hit();
        // As with effects, the hit is attached first and keeps index 0 if "index" does not parse.
        effectScript.AddSkillScriptHit( hitScript );

        JSONParserHelper.TryParseField( jsonObject, "index", ref hitScript._hitIdx, ref parsingError, ref parsingErrorMessage );
        
        JSONObject sequence = new JSONObject();
        if ( JSONParserHelper.TryGetChildObject( jsonObject, "sequence", ref sequence, ref parsingError, ref parsingErrorMessage ) )
        {
            LoadSequence( sequence, hitScript.Segments, ref parsingError, ref parsingErrorMessage );
        }
    }

    /// <summary>
    /// Shared by the script, effect and hit levels. Segments are appended in array order, which is
    /// the order they are stored in.
    /// </summary>
    private static void LoadSequence( JSONObject sequence, List<SkillScriptSegment> segments, ref bool parsingError, ref string parsingErrorMessage )
    {
        if ( sequence.IsArray )
        {
            foreach ( JSONObject segmentJSON in sequence.list )
            {
                LoadSegment( segmentJSON, segments, ref parsingError, ref parsingErrorMessage );
            }
        }
    }

    private static void LoadSegment( JSONObject segmentJSON, List<SkillScriptSegment> segments, ref bool parsingError, ref string parsingErrorMessage )
    {
        string type = string.Empty;
        JSONParserHelper.TryParseField( segmentJSON, "type", ref type, ref parsingError, ref parsingErrorMessage );
        
        // An unknown type yields null and the entry is dropped, without setting parsingError at
        // this step.
        SkillScriptSegment segment = SkillScriptHelpers.CreateSkillScriptSegment(type);
        if ( segment != null )
        {	
            string waitModeStr = string.Empty;
            JSONParserHelper.TryParseField( segmentJSON, "waitMode", ref waitModeStr, ref parsingError, ref parsingErrorMessage );
            // The wait mode is set here for every segment type, so each subclass's Load only needs
            // to parse its own fields.
            segment.WaitMode = SkillScriptHelpers.GetWaitModeFromString( waitModeStr );

            segment.Load( segmentJSON, ref parsingError, ref parsingErrorMessage );
            
            segments.Add( segment );
        }
    }
}
