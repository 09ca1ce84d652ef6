/*
 * One button for a unit's ultimate skill. Initialize stores the unit and skill ids, cooldown and
 * cost, and fills the icon, name and cost. A click sends a RequestUltimate event with both ids,
 * and long presses queue tooltip show and hide events. Queued TriggerUltimate and TriggerDeath
 * events for this unit restart the cooldown overlay or show the disabled overlay. Update drains
 * the cooldown fill each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prilalio.Events;

public class UltimateEntry : MonoBehaviour
{
    public Image SkillIconImage;
    public Text SkillNameText;
    public Text ManaCostText;

    public Image CooldownOverlayImage;
    public GameObject DisabledOverlay;

    /// <summary>
    /// Keys for the event argument dictionaries; the trigger handlers below read incoming events
    /// with the same keys.
    /// </summary>
    public const string EntityIdString = "entityId";
    public const string SkillIdString = "skillId";

    private string _entityId = string.Empty;
    private string _skillId = string.Empty;
    private int _cooldown = 0;
    private int _manaCost = 0;

    float _cooldownProgress = 0.0f;

    public void Initialize(string entityId, string skillId, int skillSlot, int cooldown, int manaCost)
    {
        _entityId = entityId;
        _skillId = skillId;
        _cooldown = cooldown;
        _manaCost = manaCost;

        // The skill id is also the asset key for the icon.
        Sprite icon = AssetLoader.Instance.GetAssetByKey<Sprite>(_skillId);

        if (SkillNameText != null)
        {
            // The name shows only when no icon is found, falling back from the skill data's name
            // to the raw skill id.
            if (icon == null)
            {
                string skillName = _skillId;

                SkillData data = GameData.Content.GetData<SkillData>(_skillId);
                if (data != null)
                    skillName = data.Name;

                SkillNameText.text = skillName;
            }
            else
                SkillNameText.text = string.Empty;
        }

        if (ManaCostText != null)
            ManaCostText.text = _manaCost.ToString();

        if (DisabledOverlay != null)
            DisabledOverlay.SetActive(false);

        if (SkillIconImage != null && icon != null)
            SkillIconImage.sprite = icon;
    }

    public void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TriggerDeath, OnTriggerDeath);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TriggerUltimate, OnTriggerUltimate);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TriggerDeath, OnTriggerDeath);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TriggerUltimate, OnTriggerUltimate);
    }

    void Update()
    {
        // Each frame removes deltaTime × ticks per second ÷ cooldown, so the fill empties over
        // cooldown simulation ticks. For example, 20 ticks per second and a cooldown of 40 take 2
        // seconds to go from 1 to 0.
        _cooldownProgress -= Time.deltaTime * StateObjectInGame.GetTicksPerSecond() / _cooldown;

        if (CooldownOverlayImage != null)
            CooldownOverlayImage.fillAmount = _cooldownProgress;
    }

    public void OnClick()
    {
        System.Collections.Generic.Dictionary<string, System.Object> args =
            new System.Collections.Generic.Dictionary<string, System.Object>();

        args.Add(EntityIdString, _entityId);
        args.Add(SkillIdString, _skillId);

        ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.RequestUltimate, args);
    }

    public void OnLongPress()
    {
        // The event carries only the skill id, under the same key that UltimateUI reads to fill
        // its tooltip.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowActionTooltip, SkillIdString, _skillId);
    }

    public void OnEndLongPress()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.HideActionTooltip);
    }

    public void OnTriggerUltimate(QueuedEventManager.QueuedEventType type,
            System.Collections.Generic.Dictionary<string, System.Object> args)
    {
        string entityId = (string) args[EntityIdString];
        string skillId = (string) args[SkillIdString];

        // Only the entry matching both this unit and this skill restarts: the fill goes back to
        // full and Update drains it again.
        if (entityId.Equals(_entityId) && skillId == _skillId)
        {
            _cooldownProgress = 1.0f;
        }
    }

    public void OnTriggerDeath(QueuedEventManager.QueuedEventType type,
        System.Collections.Generic.Dictionary<string, System.Object> args)
    {
        string entityId = (string) args[EntityIdString];

        // The death event names only the unit, so every skill entry of that unit is disabled.
        if (entityId.Equals(_entityId))
        {
            if (DisabledOverlay != null)
                DisabledOverlay.SetActive(true);
        }
    }
}
