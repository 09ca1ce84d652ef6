/*
 * Shows one AI intention as a label plus one row per scoring factor that applies to it.
 * SetIntention stores the intention and builds the label from the skill or move and its target. It
 * then adds a row for each factor with a count, showing the raw count and that count times its
 * weight from the game's AI settings. Rows are cloned from a hidden template under this object,
 * and the label ends with the raw score and the extra added on top of it.
 */
using Simulation;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using static Simulation.AIHelpers;

public class AIParameterVisualizationEntry : MonoBehaviour
{
	public Text Label;
	public AIParameterVisualizationEntryRow RowTemplate;

	public Intention _intention;

	/// <summary>
	/// Hides the template row, which is only a clone source; AddRow activates each clone itself, so
	/// rows added before this Start runs still show.
	/// </summary>
	public void Start ()
	{
		if (RowTemplate != null)
		{
			RowTemplate.gameObject.SetActive(false);
		}
	}

	public void SetIntention(Intention intention)
	{
		// Kept public so the list can match entries to intentions when it sorts them.
		_intention = intention;

		Label.text = GetIntentionDescription(intention);

        // Each check skips a factor with no count, so only factors that apply get a row.
        if (intention.potentialDamage > 0)
        {
            // Each row shows the raw value and its weighted part of the score; for example, damage
            // 40 with multiplier 70 shows 2800.
            AddRow("Damage", intention.potentialDamage, intention.potentialDamage * ClientState.Instance.Game.Ai.SkillDamageMulitplier);
        }

        if (intention.potentialHealing > 0)
        {
            AddRow("Healing", intention.potentialHealing, intention.potentialHealing * ClientState.Instance.Game.Ai.SkillHealingMultiplier);
        }

        if (intention.nbrPotentialKills > 0)
        {
            AddRow("Kills", intention.nbrPotentialKills, intention.nbrPotentialKills * ClientState.Instance.Game.Ai.SkillKillPotentialMultiplier);
        }

        if (intention.nbrEmergencySaves > 0)
        {
            AddRow("Save", intention.nbrEmergencySaves, intention.nbrEmergencySaves * ClientState.Instance.Game.Ai.SkillEmergencyHealMultiplier);
        }

        if (intention.beneficialEffectTurns > 0)
        {
            AddRow("BuffTurns", intention.beneficialEffectTurns, intention.beneficialEffectTurns * ClientState.Instance.Game.Ai.SkillBuffTurnsMultiplier);
        }

        if (intention.beneficialEffectApplications > 0)
        {
            AddRow("BuffAppl", intention.beneficialEffectApplications, intention.beneficialEffectApplications * ClientState.Instance.Game.Ai.SkillBuffApplicationMultiplier);
        }

        if (intention.detrementalEffectTurns > 0)
        {
            AddRow("DebuffTurns", intention.detrementalEffectTurns, intention.detrementalEffectTurns * ClientState.Instance.Game.Ai.SkillDebuffTurnsMultiplier);
        }

        if (intention.detrementalEffectApplications > 0)
        {
            AddRow("DebuffAppl", intention.detrementalEffectApplications, intention.detrementalEffectApplications * ClientState.Instance.Game.Ai.SkillDebuffApplicationMultiplier);
        }

        if (intention.stripTurns > 0)
        {
            AddRow("Strip", intention.stripTurns, intention.stripTurns * ClientState.Instance.Game.Ai.SkillStripTurnsMultiplier);
        }

        if (intention.cleanseTurns > 0)
        {
            AddRow("Cleanse", intention.cleanseTurns, intention.cleanseTurns * ClientState.Instance.Game.Ai.SkillCleanseTurnsMultiplier);
        }

        // Unlike the factors above, these four also show for negative counts; for example -2 with
        // multiplier 15 shows -30.
        if (intention.zoneImprovementDamageCnt != 0)
        {
            AddRow("ZoneDmg", intention.zoneImprovementDamageCnt, intention.zoneImprovementDamageCnt * ClientState.Instance.Game.Ai.MovementOffensivePositionalAdvantageMultiplier);
        }

        if (intention.zoneImprovementHealCnt != 0)
        {
            AddRow("ZoneHeal", intention.zoneImprovementHealCnt, intention.zoneImprovementHealCnt * ClientState.Instance.Game.Ai.MovementDefensivePositionalAdvantageHealingMultiplier);
        }

        if (intention.zoneImprovementBuffCnt != 0)
        {
            AddRow("ZoneBuff", intention.zoneImprovementBuffCnt, intention.zoneImprovementBuffCnt * ClientState.Instance.Game.Ai.MovementDefensivePositionalAdvantageBuffMultiplier);
        }

        if (intention.positionalAdvantageImprovementCnt != 0)
        {
            AddRow("TileAdv", intention.positionalAdvantageImprovementCnt, intention.positionalAdvantageImprovementCnt * ClientState.Instance.Game.Ai.MovementEnemyPositionalAdvantageImprovementMultiplier);
        }
	}

    /// <summary>
    /// Builds text such as a skill name with its target in parentheses for entity skills, grid
    /// coordinates in brackets for ground skills, or Move with its x and z.
    /// </summary>
    string GetIntentionDescription(Intention intention)
    {
        StringBuilder strBuilder = new StringBuilder();

        switch(intention.actionType)
        {
            case Simulation.Action.Type.Skill:
            {
                string skillId = intention.skill.Id;
                // Target details depend on the skill data, so a missing record gives only Unknown
                // Skill, with no target.
                SkillData skillData = GameData.Content.GetData<SkillData>(skillId);
                if (skillData != null)
                {
                    strBuilder.Append(skillData.Name);

                    if(skillData.TargetType == Simulation.SkillTargetType.Entity)
                    {
                        string entityId = intention.targetId;

                        // The target entity is looked up in the live game state; if it or its data
                        // is missing, the name is left off and only the skill name shows.
                        Simulation.EntityState targetEntityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, entityId);

                        if(targetEntityState != null)
                        {
                            EntityData entityData = GameData.Content.GetData<EntityData>(targetEntityState.EntityKey);

                            if(entityData != null)
                            {
                                strBuilder.Append(string.Format(" ({0})", entityData.Name));
                            }
                        }
                    }
                    else if(skillData.TargetType == Simulation.SkillTargetType.Ground)
                    {
                        strBuilder.Append(string.Format(" [{0},{1}]", intention.x, intention.z));
                    }
                }
                else
                {
                    strBuilder.Append("Unknown Skill");
                }
                break;
            }
            case Simulation.Action.Type.Move:
            {
                strBuilder.Append("Move");
                strBuilder.Append(string.Format(" ({0}, {1})", intention.x, intention.z));
                break;
            }
            default:
            {
                strBuilder.Append("???");
                break;
            }
        }

        // Shows the raw score and its difference to the final score; for example rawScore 120 and
        // score 150 give [120+30], and a lower final score gives a negative second number.
        strBuilder.Append(string.Format(" [{0}+{1}]", intention.rawScore, intention.score - intention.rawScore));

        return strBuilder.ToString();
    }

    /// <summary>
    /// Clones the row template under this entry and fills its three texts; with no template nothing
    /// is added. Each clone goes last among this object's children, so rows follow the order in
    /// which SetIntention checks the factors.
    /// </summary>
    void AddRow(string label, int value, int score)
    {
        if (RowTemplate != null)
        {
            AIParameterVisualizationEntryRow newInstance = GameObject.Instantiate(RowTemplate, transform);

            if (newInstance != null)
            {
                newInstance.gameObject.SetActive(true);
                newInstance.Label.text = label;
                newInstance.Value.text = value.ToString();
                newInstance.Score.text = score.ToString();
            }
        }
    }
}
