/*
 * Keeps four skill slots under SkillContainer and fills them by index from entityData.Skill. It
 * also shows or hides one shared ActionTooltip when the slots queue tooltip events; the listeners
 * are added in Start and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollectionInfoSkillGroup : MonoBehaviour
{
    public GameObject SkillContainer;
    public GameObject SkillPrefab;

    public ActionTooltip SkillToolTip;

    /// <summary>
    /// Slots are kept in creation order, and index i is paired with entityData.Skill[i].
    /// </summary>
    private List<GameObject> _instances = new List<GameObject>();

    // ---------------------------------------
    // Standard Unity Functions
    private void Start()
    {
        Prilalio.Events.QueuedEventManager.AddListener(Prilalio.Events.QueuedEventManager.QueuedEventType.ShowActionTooltip, OnShowTooltip);
        Prilalio.Events.QueuedEventManager.AddListener(Prilalio.Events.QueuedEventManager.QueuedEventType.HideActionTooltip, OnHideTooltip);
    }

    private void OnDestroy()
    {
        Prilalio.Events.QueuedEventManager.RemoveListener(Prilalio.Events.QueuedEventManager.QueuedEventType.ShowActionTooltip, OnShowTooltip);
        Prilalio.Events.QueuedEventManager.RemoveListener(Prilalio.Events.QueuedEventManager.QueuedEventType.HideActionTooltip, OnHideTooltip);
    }

    // ---------------------------------------
    // Class specific Functions
    public void Initialize()
    {
        // Clearing first stops a repeated Initialize from stacking extra slots.
        Clear();

        if (SkillPrefab != null && SkillContainer != null)
        {
            // The slot count is fixed at four, so entityData.Skill needs at least that many
            // entries or Populate's indexing throws.
            for (int i = 0; i < 4; ++i)
            {
                GameObject instance = Instantiate(SkillPrefab, SkillContainer.transform);
                if (instance != null)
                {
                    _instances.Add(instance);
                }
            }
        }
    }

    public void Populate(PlayerData_Entity playerEntity, EntityData entityData)
    {
        if (playerEntity != null && entityData != null)
        {
            for (int i = 0; i < _instances.Count; ++i)
            {
                GameObject instance = _instances[i];
                if (instance != null)
                {
                    CollectionInfoSkillEntry skillEntry = instance.GetComponent<CollectionInfoSkillEntry>();
                    if (skillEntry != null)
                    {
                        // The level is given as -1, and the entry keeps its level group hidden in
                        // any case.
                        skillEntry.Initialize(entityData.Skill[i], -1);
                    }
                }
            }
        }
    }

    private void Clear()
    {
        foreach (var instance in _instances)
        {
            Destroy(instance);
        }
        _instances.Clear();
    }

    private void OnShowTooltip(Prilalio.Events.QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        if (SkillToolTip != null)
        {
            // The id is read with the key shared with CollectionInfoSkillEntry and cast to string.
            SkillToolTip.SetSkillId((string)args[CollectionInfoSkillEntry.SkillToolTipSkillId]);
            SkillToolTip.gameObject.SetActive(true);
        }
    }

    private void OnHideTooltip(Prilalio.Events.QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        if (SkillToolTip != null)
        {
            SkillToolTip.gameObject.SetActive(false);
        }
    }
}
