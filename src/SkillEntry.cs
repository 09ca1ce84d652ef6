/*
 * One skill button for one entity. Populate fills name, icon, cooldown, cost and readiness from
 * the SkillState and its SkillData. OnClick queues SelectAction with the keys SelectTarget reads,
 * which starts targeting. Every entry also listens to SelectAction and highlights itself only when
 * the selected skill id equals its own. A long press queues tooltip show and hide events that
 * SkillUI handles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Simulation;

using Prilalio.Events;


public class SkillEntry : MonoBehaviour 
{
    /// <summary>
    /// SkillIdString is the payload key for the tooltip events, which SkillUI.OnShowTooltip reads.
    /// Selection events use "skillIdString" instead.
    /// </summary>
    public const string EntityIdString = "entityId";
    public const string SkillIdString = "skillId";

    public Image SkillIconImage;
    public Text SkillNameText;
    public Text CoolDownText;
    public Image CooldownOverlayImage;
    public Text CommandCostText;

    [Header("Hihglight")]
    public GameObject HighlightBorder;
    public GameObject HighlightShine;

    [Header("Ultimate")]
    public GameObject DisabledOverlay;
    public GameObject ReadyShine;


    private string _entityId;
    private string _skillId;





	void Start () 
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SelectAction, OnSelectAction);
	}


    private void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SelectAction, OnSelectAction);
    }


    public void Populate(string entityId, SkillState skillState)
    {
        // A null state leaves the entry untouched, including the ids from its previous use.
        if (skillState != null)
        {
            _entityId = entityId;
            _skillId = skillState.Id;

            var skillData = GameData.Content.GetData<SkillData>(_skillId);

            if (SkillNameText != null && skillData != null)
            {
                SkillNameText.text = skillData.Name;
            }

            if (SkillIconImage != null && skillData != null)
            {
                Sprite icon = AssetLoader.Instance.GetAssetByKey<Sprite>(skillData.IconKey);
                SkillIconImage.sprite = icon;
            }

            if (CooldownOverlayImage != null)
            {
                if (skillState.Cooldown > 0)
                {
                    // The overlay fill is the remaining fraction; for example, 2 turns left of a
                    // 4-turn cooldown gives 0.5.
                    CooldownOverlayImage.fillAmount = (float)skillState.RemainingCooldown / (float)skillState.Cooldown;
                }
                else
                {
                    // With Cooldown 0 this gives a fill of 0, avoiding division by zero.
                    CooldownOverlayImage.fillAmount = (float) skillState.Cooldown;
                }
            }

            if (CoolDownText != null)
            {
                if (skillState.RemainingCooldown > 0)
                {
                    CoolDownText.text = skillState.RemainingCooldown.ToString();
                }
                else
                {
                    CoolDownText.text = string.Empty;
                }
            }

            if (CommandCostText != null)
            {
                CommandCostText.text = skillState.ManaCost.ToString();
            }

            if (DisabledOverlay != null)
            {
                // DisabledOverlay and ReadyShine are always opposite, and both follow the same
                // CanTriggerSkill check that gates the button.
                DisabledOverlay.SetActive(!SkillHelpers.CanTriggerSkill(ClientState.Instance.Game, _entityId, _skillId));
            }

            if (ReadyShine != null)
            {
                ReadyShine.SetActive(SkillHelpers.CanTriggerSkill(ClientState.Instance.Game, _entityId, _skillId));
            }

            // Only a ButtonLongPress on this same object is made non-interactable.
            var longPressButton = GetComponent<ButtonLongPress>();
            if (longPressButton != null)
            {
                longPressButton.interactable = SkillHelpers.CanTriggerSkill(ClientState.Instance.Game, _entityId, _skillId);
            }
        }
    }


    public void OnClick()
    {
        var dict = new Dictionary<string, object>();
        // Keys match what SelectTarget.OnSelectAction reads. "entityId" is read there as
        // AttackingEntityIdString.
        dict["actionType"] = Simulation.Action.Type.Skill;
        dict[EntityIdString] = _entityId;
        dict["skillIdString"] = _skillId;

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SelectAction, dict);
    }


    /// <summary>
    /// Called when long held, and before release. The tooltip should be displayed here.
    /// </summary>
    public void OnLongPress()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowActionTooltip, SkillIdString, _skillId);
    }


    /// <summary>
    /// Called after a longpress has concluded.
    /// </summary>
    public void OnLongPressDone()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.HideActionTooltip);
    }


    /// <summary>
    /// Show it as selected by enabling a renderer/canvas group.
    /// </summary>
    private void OnSelectAction(QueuedEventManager.QueuedEventType type, Dictionary<string,object> args)
    {
        // Only skill ids are compared, so every entry showing the same skill id lights up. Events
        // without the key switch both highlights off.
        if(args.ContainsKey("skillIdString"))
        {
            var skillIdString = (string)args["skillIdString"];
            if (HighlightBorder != null)
            {
                HighlightBorder.SetActive(skillIdString == _skillId);
            }
            if (HighlightShine != null)
            {
                HighlightShine.SetActive(skillIdString == _skillId);
            }
        }
        else
        {
            if (HighlightBorder != null)
            {
                HighlightBorder.SetActive(false);
            }
            if (HighlightShine != null)
            {
                HighlightShine.SetActive(false);
            }
        }
    }


}
