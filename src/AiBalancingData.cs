/*
 * Carries the integer weights that tune AI choices about skills and movement, read from one server
 * content record. AiBalancingDataholder registers under the "aiBalancing" identifier, and
 * ContentData passes it each record of that type. ParseData reads sixteen fields by their exact
 * JSON names into the record object. It threads one error flag and one message string through
 * every read and logs the message once at the end if any read reported a problem.
 */
using Prilalio.Json;
using UnityEngine;

/// <summary>
/// All sixteen fields are plain ints with no bounds checked here, so any range rules belong to the
/// code that reads them.
/// </summary>
public class AiBalancingData
{
    public int NearDeathHealthPercentage;
    public int Randomness;
    public int SkillDamageMulitplier;
    public int SkillHealingMultiplier;
    public int SkillKillPotentialMultiplier;
    public int SkillEmergencyHealMultiplier;
    public int SkillBuffApplicationMultiplier;
    public int SkillBuffTurnsMultiplier;
    public int SkillDebuffApplicationMultiplier;
    public int SkillDebuffTurnsMultiplier;
    public int SkillStripTurnsMultiplier;
    public int SkillCleanseTurnsMultiplier;
    public int MovementDefensivePositionalAdvantageHealingMultiplier;
    public int MovementDefensivePositionalAdvantageBuffMultiplier;
    public int MovementOffensivePositionalAdvantageMultiplier;
    public int MovementEnemyPositionalAdvantageImprovementMultiplier;
}


public class AiBalancingDataholder : ContentDataHolder<AiBalancingData>
{
    protected override void SetDataTypeIdentifier(out string identifier)
    {
        // ContentData indexes holders by this string and matches it against each server block's
        // dataType. It also names this holder's cache file, aiBalancing.json.
        identifier = "aiBalancing";
    }

    /// <summary>
    /// The record passed in can be one already stored under the same key, so this may be refilling
    /// an existing object rather than a new one.
    /// </summary>
    protected override void ParseData(AiBalancingData data, JSONObject jsonObject)
    {
        bool foundParseError = false;
        // Starts as a prefix such as "JSON Parsing error aiBalancing : ", and the helper can
        // append details to it through the ref parameter.
        string parseErrors = string.Format("JSON Parsing error {0} : ", DataTypeIdentifier);

        JSONParserHelper.TryParseField(jsonObject, "NearDeathHealthPercentage", ref data.NearDeathHealthPercentage, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "Randomness", ref data.Randomness, ref foundParseError, ref parseErrors);
        // The JSON key is matched exactly as written, so it must keep the server data's spelling
        // even if the field is renamed.
        JSONParserHelper.TryParseField(jsonObject, "SkillDamageMulitplier", ref data.SkillDamageMulitplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "SkillHealingMultiplier", ref data.SkillHealingMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "SkillKillPotentialMultiplier", ref data.SkillKillPotentialMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "SkillEmergencyHealMultiplier", ref data.SkillEmergencyHealMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "SkillBuffApplicationMultiplier", ref data.SkillBuffApplicationMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "SkillBuffTurnsMultiplier", ref data.SkillBuffTurnsMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "SkillDebuffApplicationMultiplier", ref data.SkillDebuffApplicationMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "SkillDebuffTurnsMultiplier", ref data.SkillDebuffTurnsMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "SkillStripTurnsMultiplier", ref data.SkillStripTurnsMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "SkillCleanseTurnsMultiplier", ref data.SkillCleanseTurnsMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "MovementDefensivePositionalAdvantageHealingMultiplier", ref data.MovementDefensivePositionalAdvantageHealingMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "MovementDefensivePositionalAdvantageBuffMultiplier", ref data.MovementDefensivePositionalAdvantageBuffMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "MovementOffensivePositionalAdvantageMultiplier", ref data.MovementOffensivePositionalAdvantageMultiplier, ref foundParseError, ref parseErrors);
        JSONParserHelper.TryParseField(jsonObject, "MovementEnemyPositionalAdvantageImprovementMultiplier", ref data.MovementEnemyPositionalAdvantageImprovementMultiplier, ref foundParseError, ref parseErrors);

        // Problems are logged once, after every read has been attempted, as a single combined
        // message.
        if (foundParseError)
        {
            Debug.LogError(parseErrors);
        }
    }
}
