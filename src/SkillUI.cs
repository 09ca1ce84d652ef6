/*
 * Skill bar for the selected entity. Initialize builds a fixed pool of SkillEntry buttons,
 * MaxAmountOfSkills regular slots and MaxAmountOfUltimates ultimate slots, all hidden. On
 * PopulateSkillUI the entity's skills fill slots in array order, and the first filled entry is
 * clicked so targeting starts at once. AcceptAction, or switching into auto mode, hides the pool
 * again. Tooltip events from SkillEntry long presses show or hide the tooltip.
 */
using System.Collections.Generic;
using UnityEngine;

using Simulation;

using Prilalio.Events;


public class SkillUI : MonoBehaviour
{
    public const string EntityIdString = "entityId";

    public GameObject SkillPrefab;
    public GameObject UltimatePrefab;
    public GameObject SkillContainer;
    public MoveEntry MoveEntry;
    public ActionTooltip Tooltip;

    /// <summary>
    /// Pool sizes. Skills beyond these counts are not shown.
    /// </summary>
    public int MaxAmountOfSkills = 3;
    public int MaxAmountOfUltimates = 1;



    private List<SkillEntry> _skillInstances = new List<SkillEntry>();
    private List<SkillEntry> _ultimateInstances = new List<SkillEntry>();



    public void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PopulateSkillUI, PopulateSkills);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.AcceptAction, OnHideSkillOptions);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.UpdateAutoManualMode, OnHideSkillOptions);

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowActionTooltip, OnShowTooltip);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.HideActionTooltip, OnHideTooltip);

        Initialize();
    }


    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PopulateSkillUI, PopulateSkills);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.AcceptAction, OnHideSkillOptions);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.UpdateAutoManualMode, OnHideSkillOptions);

        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowActionTooltip, OnShowTooltip);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.HideActionTooltip, OnHideTooltip);
    }


    public void Initialize()
    {
        // Clearing first lets Initialize run again without duplicating entries. The lists are
        // emptied at once, even though Unity's Destroy takes effect later.
        Clear();

        if (SkillContainer != null)
        {
            if (SkillPrefab != null)
            {
                for (int i = 0; i < MaxAmountOfSkills; i++)
                {
                    GameObject skillInstance = Instantiate(SkillPrefab, SkillContainer.transform) as GameObject;
                    if (skillInstance != null)
                    {
                        var skillEntry = skillInstance.GetComponent<SkillEntry>();
                        if (skillEntry != null)
                        {
                            _skillInstances.Add(skillEntry);
                            skillInstance.SetActive(false);
                        }
                        else
                        {
                            // Instances whose prefab lacks SkillEntry are discarded, so the pool
                            // can end up smaller than the configured count.
                            Destroy(skillInstance);
                        }
                    }
                }
            }

            if (UltimatePrefab != null )
            {
                for (int i = 0; i < MaxAmountOfUltimates; i++)
                {
                    GameObject ultimateInstance = Instantiate(UltimatePrefab, SkillContainer.transform) as GameObject;
                    if (ultimateInstance != null)
                    {
                        var ultimateEntry = ultimateInstance.GetComponent<SkillEntry>();
                        if (ultimateEntry != null)
                        {
                            _ultimateInstances.Add(ultimateEntry);
                            ultimateInstance.SetActive(false);
                        }
                        else
                        {
                            Destroy(ultimateInstance);
                        }
                    }
                }
            }
            // The container starts hidden until PopulateSkills runs. A null container skips the
            // whole pool build.
            SkillContainer.SetActive(false);
		}
    }


    private void Clear()
    {
        foreach(var instance in _skillInstances)
        {
            Destroy(instance.gameObject);
        }
        _skillInstances.Clear();

        foreach(var instance in _ultimateInstances)
        {
            Destroy(instance.gameObject);
        }
        _ultimateInstances.Clear();
    }


    /// <summary>
    /// If a skillButton on the ui is pressed, populate and show skillentries.
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="args">Parameters</param>
    private void PopulateSkills(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // All slots are hidden first, so slots unused by this entity stay hidden.
        HideSkillOptions();

        var entityId = (string)args[EntityIdString];
        var entityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, entityId);
        SkillEntry firstSkill = null;
        if(entityState != null)
        {
            int skillIndex = 0;
            int ultimateIndex = 0;

            for(int i = 0; i < entityState.Skills.Length; i++)
            {
                var skillState = entityState.Skills[i];
                if (skillState != null)
                {
                    // Get skillEntry instance
                    SkillEntry instance = null;

                    // Ultimate
                    if (skillState.Type == SkillType.Ultimate)
                    {
                        if (ultimateIndex < _ultimateInstances.Count)
                        {
                            instance = _ultimateInstances[ultimateIndex];
                        }
                        // The index advances even when the pool is full, so extra ultimates are
                        // skipped. Skill types other than Ultimate and Active get no slot at all.
                        ultimateIndex++;
                    }
                    // Skill
                    else if (skillState.Type == SkillType.Active)
                    {
                        if (skillIndex < _skillInstances.Count)
                        {
                            instance = _skillInstances[skillIndex];
                        }
                        // For example, with 3 regular slots and 4 active skills, the fourth gets
                        // no slot.
                        skillIndex++;
                    }

                    // Populate skillentry instance and enable
                    if (instance != null)
                    {
                        // Keep first skill stored so we can press it.
                        if (firstSkill == null)
                        {
                            // The first filled entry follows array order, so it is an ultimate if
                            // one comes before any active skill.
                            firstSkill = instance;
                        }

                        instance.Populate(entityId, skillState);
                        instance.gameObject.SetActive(true);
                    }
                }
            }
        }

        // Fire the first skill event to start the skill process
        if (firstSkill != null)
        {
            // Clicking queues SelectAction, which SelectTarget uses to start targeting with this
            // skill.
            firstSkill.OnClick();

        }


        SkillContainer.SetActive(true);

        if (this.MoveEntry != null)
        {
            // The move button is pointed at this entity even when it has no skills.
            this.MoveEntry.SetEntityId(entityId);
        }
    }


    private void OnHideSkillOptions(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // For UpdateAutoManualMode, options are hidden only when IsAutoMode reads true while the
        // event is handled. AcceptAction always hides them.
        if (type == Prilalio.Events.QueuedEventManager.QueuedEventType.UpdateAutoManualMode && !StateObjectInGame.IsAutoMode)
        {
            // Don't hide when unchecking auto mode.
            return;
        }

        HideSkillOptions();


    }


    private void HideSkillOptions()
    {
        foreach(var skillInstance in _skillInstances)
        {
            skillInstance.gameObject.SetActive(false);
        }

        foreach (var ultimateInstance in _ultimateInstances)
        {
            ultimateInstance.gameObject.SetActive(false);
        }

        if (Tooltip != null)
        {
            Tooltip.gameObject.SetActive(false);
        }

        SkillContainer.SetActive(false);
    }


    public void OnShowTooltip(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        if (Tooltip != null)
        {
            // Reads the key that SkillEntry.OnLongPress passes with the skill id. The cast throws
            // if the key is absent.
            Tooltip.SetSkillId((string)args[SkillEntry.SkillIdString]);
            Tooltip.gameObject.SetActive(true);
        }
    }


    public void OnHideTooltip(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        if (Tooltip != null)
        {
            Tooltip.gameObject.SetActive(false);
        }
    }
}
