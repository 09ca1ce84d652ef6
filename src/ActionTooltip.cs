/*
 * Fills the name and description texts for a skill id from game data. An unknown id blanks both
 * texts. The description gains a reuse note when Cooldown is above 1 and a command cost line for
 * Ultimate skills.
 */
using UnityEngine;
using UnityEngine.UI;
using Simulation;

public class ActionTooltip : MonoBehaviour
{
    public Text UltimateDisplayNameText;
    public Text UltimateDescriptionText;

    public void SetSkillId(string skillId)
    {
        string name = string.Empty;
        string description = string.Empty;

        SkillData skillData = GameData.Content.GetData<SkillData>(skillId);
        if (skillData != null)
        {
            name = skillData.Name;
            description = skillData.Description;
            // A cooldown of 1 adds no note; Cooldown 3 appends "(Reusable in 3 turn(s))" after a
            // blank line.
            if (skillData.Cooldown > 1)
            {
                description = string.Format("{0}\n\n(Reusable in {1} turn(s))", description, skillData.Cooldown);
            }

            if (skillData.SkillType == SkillType.Ultimate)
            {
                description = string.Format("{0}\n\nCommand Cost: {1}", description, skillData.ManaCost);
            }
        }

        if (UltimateDisplayNameText != null)
        {
            UltimateDisplayNameText.text = name;
        }

        if (UltimateDescriptionText != null)
        {
            UltimateDescriptionText.text = description;
        }
    }

}
