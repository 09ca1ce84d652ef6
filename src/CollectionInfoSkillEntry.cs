/*
 * Shows one skill slot. Initialize looks up the skill's data and sets its icon and level texts; a
 * long press queues ShowActionTooltip with the skill id, and releasing queues HideActionTooltip
 * for the skill group to handle.
 */
using UnityEngine;
using UnityEngine.UI;

using Prilalio.Events;

public class CollectionInfoSkillEntry : MonoBehaviour
{
    /// <summary>
    /// The argument key that CollectionInfoSkillGroup.OnShowTooltip reads the skill id from.
    /// </summary>
    public const string SkillToolTipSkillId = "skillId";

    public Image Icon;
    public GameObject LevelGroup;
    public Text Level;
    public Text MaxLevel;

    // Interaction variables
    private string _skillId;

    public void Initialize(string skillId, int level)
    {
        _skillId = skillId;

        SkillData skillData = GameData.Content.GetData<SkillData>(skillId);

        // With no skill data, both the icon and the level group stay hidden.
        Icon.gameObject.SetActive(skillData != null);
        LevelGroup.SetActive(skillData != null);

        if (skillData != null)
        {
            if (Icon != null)
            {
                Sprite skillIcon = AssetLoader.Instance.GetAssetByKey<Sprite>(skillData.IconKey);
                Icon.sprite = skillIcon;
            }

            // Hide the level until we can populate the players level
            LevelGroup.SetActive(false);

            if (Level != null)
            {
                // The texts are filled even while the group is hidden, so showing the group later
                // needs no second call.
                Level.text = level.ToString();
            }

            if (MaxLevel != null)
            {
                MaxLevel.text = skillData.MaxLevel.ToString();
            }
        }
    }

    public void OnLongClick()
    {
        // A slot with no skill id queues nothing, while the release always queues the hide event.
        if (!string.IsNullOrEmpty(_skillId))
        {
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowActionTooltip, SkillToolTipSkillId, _skillId);
        }
    }

    public void OnLongClickEnd()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.HideActionTooltip);
    }
}
