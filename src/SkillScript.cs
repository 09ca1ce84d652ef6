/*
 * An in-memory tree for one skill script. A SkillScript holds a top-level segment list and a set
 * of effects. Each effect holds its own segments, a hit sequencing mode and delay, and a set of
 * hits, and each hit holds its own segments. SkillScriptHelpers turns the JSON string tokens into
 * segment objects and enum values.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillScript
{
    public enum SequencingMode { Serial, Parallel };

    public string Key { get { return _key; } }
    public List<SkillScriptSegment> Segments { get { return _segments; } }

    // Multi-effect support
    public SequencingMode EffectSequencingMode { get { return _effectSequencingMode; } set { _effectSequencingMode = value; } }

    /// <summary>
    /// A linear search returns the first effect whose EffectIdx equals idx, or null when none
    /// matches. If two effects share an index, the later one cannot be reached through this lookup.
    /// </summary>
    public SkillScript_Effect GetSkillScriptEffect(int idx)
    {
        SkillScript_Effect skillScript = null;
        foreach( SkillScript_Effect hitScript in _effects )
        {
            if( hitScript.EffectIdx == idx )
            {
                skillScript = hitScript;
                break;
            }
        }
        
        return skillScript;
    }

    public void AddSkillScriptEffect(SkillScript_Effect effectScript)
    {
        _effects.Add(effectScript);
    }

    /// <summary>
    /// Public so the loader can fill it by ref; readers use Key.
    /// </summary>
    public string _key = string.Empty;
    private List<SkillScriptSegment> _segments = new List<SkillScriptSegment>();

    // Multi-effect support
    private List<SkillScript_Effect> _effects = new List<SkillScript_Effect>();
    private SequencingMode _effectSequencingMode = SequencingMode.Serial;
}

public class SkillScript_Effect
{
    public int EffectIdx { get { return _effectIdx; } }
    public SkillScript.SequencingMode HitSequencingMode { get { return _hitSequencingMode; } set { _hitSequencingMode = value; } }
    public float HitDelay { get { return _hitDelay; } }
    public List<SkillScriptSegment> Segments { get { return _segments; } }

    /// <summary>
    /// Same first-match-or-null search as GetSkillScriptEffect, over this effect's hits.
    /// </summary>
    public SkillScript_Hit GetSkillScriptHit(int idx)
    {
        SkillScript_Hit skillScript = null;
        foreach( SkillScript_Hit hitScript in _hits )
        {
            if( hitScript.HitIdx == idx )
            {
                skillScript = hitScript;
                break;
            }
        }
        
        return skillScript;
    }

    public void AddSkillScriptHit(SkillScript_Hit hitScript)
    {
        _hits.Add(hitScript);
    }

    /// <summary>
    /// Public so the loader can fill it by ref; it stays 0 if the JSON gives no "index".
    /// </summary>
    public int _effectIdx = 0;
    private SkillScript.SequencingMode _hitSequencingMode = SkillScript.SequencingMode.Serial;
    public float _hitDelay = 0f;
    private List<SkillScriptSegment> _segments = new List<SkillScriptSegment>();
    private List<SkillScript_Hit> _hits = new List<SkillScript_Hit>();
}

public class SkillScript_Hit
{
    public int HitIdx { get { return _hitIdx; } }
    public List<SkillScriptSegment> Segments { get { return _segments; } }

	public int _hitIdx = 0;
    private List<SkillScriptSegment> _segments = new List<SkillScriptSegment>();
}

public class SkillScriptHelpers
{
    /// <summary>
    /// The match is exact and case-sensitive. An unknown or empty type returns null, which
    /// LoadSegment treats as "skip this entry".
    /// </summary>
    public static SkillScriptSegment CreateSkillScriptSegment(string type)
    {
	    switch (type)
	    {
		    case "DELAY":
			    return new SkillScriptSegment_Delay();

		    case "SHOW_CONSEQUENCES":
			    return new SkillScriptSegment_ShowConsequences();
                
            case "PLAY_AUDIO":
                return new SkillScriptSegment_PlayAudio();
                
            case "AIM":
                return new SkillScriptSegment_Aim();
                
            case "ATTACK":
                return new SkillScriptSegment_Attack();

            case "PLAY_EFFECT":
                return new SkillScriptSegment_PlayEffect();
	    }

	    return null;
    }

    public static SkillScript.SequencingMode GetSequencingModeFromString( string s)
    {
        switch (s)
        {
        case "SERIAL":
            return SkillScript.SequencingMode.Serial;
        case "PARALLEL":
            return SkillScript.SequencingMode.Parallel;
        }
        
        // Any other string, including an empty one from a missing field or lowercase "parallel",
        // falls back to Serial.
        return SkillScript.SequencingMode.Serial;
    }

    public static PlaybackSegment.EWaitMode GetWaitModeFromString(string s)
    {
        switch (s)
        {
        case "NONE":
            return PlaybackSegment.EWaitMode.WaitNone;
        case "VISUAL":
            return PlaybackSegment.EWaitMode.WaitVisual;
        case "ALL":
            return PlaybackSegment.EWaitMode.WaitAll;
        }
        
        // Unrecognised strings fall back to WaitNone, just as unknown sequencing modes fall back
        // to Serial.
        return PlaybackSegment.EWaitMode.WaitNone;
    }
}
