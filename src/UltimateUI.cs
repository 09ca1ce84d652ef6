/*
 * Panel listing ultimate skills above a shared mana bar. Start hides the panel and subscribes to
 * the queued Tick and tooltip events, and OnDestroy removes those listeners. OnTick turns each
 * UseSkill consequence of a simulation tick into a queued TriggerUltimate event for the matching
 * entry. OnPopulateUltimateUI creates one entry per description, and OnChangeUltimateUI shows or
 * hides the panel. Update refills mana while the game is not paused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prilalio.Events;

public class UltimateUI : MonoBehaviour
{
    /// <summary>
    /// Data for one entry, carried in the populate event's list; its fields go straight into
    /// UltimateEntry.Initialize.
    /// </summary>
    public class UltimateDesc
    {
        public string EntityId;
        public string SkillId;
        public int SkillSlot;
        public int Cooldown;
        public int ManaCost;
    }

    public ActionTooltip UltimateTooltip;
    public GameObject UltimateList;
    public GameObject UltimateEntryPrefab;

    public Text CurrentManaText;
    public Slider ManaBarSlider;

    /// <summary>
    /// Argument keys read by OnPopulateUltimateUI and OnChangeUltimateUI.
    /// </summary>
    public const string UltimateDescListString = "UltDescs";
    public const string VisibleString = "visible";

    /// <summary>
    /// Mana gained per simulation tick; Update converts it to real time.
    /// </summary>
    private float _currentRechargeRate;
    private float _currentMana;

    void Start()
    {
        // The panel starts hidden; the listeners registered next stay registered while it is
        // inactive.
        gameObject.SetActive(false);

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Tick, OnTick);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowActionTooltip, OnShowUltimateTooltip);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.HideActionTooltip, OnHideUltimateTooltip);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Tick, OnTick);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowActionTooltip, OnShowUltimateTooltip);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.HideActionTooltip, OnHideUltimateTooltip);
    }

    void Update()
    {
        if (!StateObjectInGame.IsPaused)
        {
            // Mana grows by rate × ticks per second each real second, capped at 10. For example,
            // rate 0.05 at 20 ticks per second adds 1 mana per second. Unity does not call Update
            // on inactive objects, so there is no refill while the panel is hidden.
            _currentMana = System.Math.Min(_currentMana + 
                Time.deltaTime * _currentRechargeRate * StateObjectInGame.GetTicksPerSecond(),
                10.0f);

            if (ManaBarSlider != null)
                ManaBarSlider.value = _currentMana;

            if (CurrentManaText != null)
                CurrentManaText.text = Mathf.FloorToInt(_currentMana).ToString();
        }
    }

    public static void ShowUltimateUI(bool visible)
    {
    }

    public void OnChangeUltimateUI(QueuedEventManager.QueuedEventType type,
        System.Collections.Generic.Dictionary<string, System.Object> args)
    {
        bool visible = (bool) args[VisibleString];
        gameObject.SetActive(visible);
    }

    public void OnPopulateUltimateUI(QueuedEventManager.QueuedEventType type,
        System.Collections.Generic.Dictionary<string, System.Object> args)
    {
        System.Collections.Generic.List<UltimateDesc> ultimateDescs = 
            (System.Collections.Generic.List<UltimateDesc>) args[UltimateDescListString];

        foreach (UltimateDesc ultimateDesc in ultimateDescs)
        {
            if (UltimateEntryPrefab != null)
            {
                // New entries go under UltimateList and existing ones are kept, so a second
                // populate event adds to the list.
                GameObject ultimateEntry = GameObject.Instantiate(UltimateEntryPrefab, UltimateList.transform);
                if (ultimateEntry != null)
                {
                    UltimateEntry entryScript = ultimateEntry.GetComponent<UltimateEntry>();
                    if (entryScript != null)
                        entryScript.Initialize(
                            ultimateDesc.EntityId, ultimateDesc.SkillId,
                            ultimateDesc.SkillSlot, ultimateDesc.Cooldown, ultimateDesc.ManaCost);
                }
            }
        }
    }

    public void OnShowUltimateTooltip(QueuedEventManager.QueuedEventType type,
        System.Collections.Generic.Dictionary<string, System.Object> args)
    {
        if (UltimateTooltip != null)
        {
            // The key matches the one UltimateEntry uses when it queues this event.
            UltimateTooltip.SetSkillId((string) args["skillId"]);
            UltimateTooltip.gameObject.SetActive(true);
        }
    }

    public void OnHideUltimateTooltip(QueuedEventManager.QueuedEventType type,
        System.Collections.Generic.Dictionary<string, System.Object> args)
    {
        if (UltimateTooltip != null)
        {
            UltimateTooltip.gameObject.SetActive(false);
        }
    }

    public void OnTick(QueuedEventManager.QueuedEventType type,
            System.Collections.Generic.Dictionary<string, System.Object> args)
    {
        System.Collections.Generic.List<Simulation.Consequence> consequences =
            (System.Collections.Generic.List<Simulation.Consequence>) args["consequences"];

        foreach (Simulation.Consequence consequence in consequences)
        {
            switch (consequence.ConsequenceType)
            {
                case Simulation.Consequence.Type.UseSkill:
                {
                    string entityId = (string) consequence._arguments["entityId"];
                    string skillId = (string) consequence._arguments["skillId"];

                    // Each UseSkill gets its own argument dictionary. Reassigning the parameter
                    // leaves the caller's dictionary and the consequence list being iterated
                    // untouched.
                    args = new System.Collections.Generic.Dictionary<string, object>();
                    args.Add("entityId", entityId);
                    args.Add("skillId", skillId);
                    QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.TriggerUltimate, args);
                }
                    break;

                case Simulation.Consequence.Type.UpdateCommandBar:
                {
                }
                    break;
            }
        }
    }
}
