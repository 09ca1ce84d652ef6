/*
 * Displays one team slot on the setup screen. It listens for queued slot events and acts only on
 * those whose "Slot" value equals its SlotIndex, which TeamSetupScreen sets when it creates the
 * entry. SetSelectedId replaces the portrait child with the empty prefab for an empty id or with a
 * UnitIconEntry for a unit id, and skips the rebuild when the id is unchanged. The enemy variant
 * also overrides the icon's key, grade and level, and a click reports the slot index back.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Events;

public class TeamSetupScreenSelectedUnitEntry : MonoBehaviour
{
    public GameObject EmptyPrefab;
    public GameObject UnitIconPrefab;
    public GameObject PortraitSlot;

    /// <summary>
    /// Argument keys that TeamSetupScreen also uses, as matching string literals, when it builds
    /// and reads these dictionaries.
    /// </summary>
    public const string SlotText = "Slot";
    public const string UnitIdText = "Id";
    public const string UnitKeyText = "Key";
    public const string UnitGradeText = "Grade";
    public const string UnitLevelText = "Level";


    private GameObject CurrentEntry;
    /// <summary>
    /// Starts non-empty, so the first SetSelectedId with an empty id still passes the change check
    /// and builds the empty portrait.
    /// </summary>
    private string _selectedId = "<fnord>";
    private int _slotIndex;
    public int SlotIndex
    {
        set
        {
            _slotIndex = value;
        }
        get
        {
            return _slotIndex;
        }
    }

    void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TeamSetupScreenSetSelectedUnit, OnSetSelectedUnit);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TeamSetupScreenSetEnemyUnit, OnSetEnemyUnit);
    }

    void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TeamSetupScreenSetSelectedUnit, OnSetSelectedUnit);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TeamSetupScreenSetEnemyUnit, OnSetEnemyUnit);
    }

    void OnSetSelectedUnit(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        int slot = (int)args[SlotText];
        if (slot == _slotIndex)
        {
            string id = (string)args[UnitIdText];
            SetSelectedId(id);
        }
    }

    void OnSetEnemyUnit(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Uses the same slot match as OnSetSelectedUnit. The args must also carry Key, Grade and
        // Level, which are read only when an icon with a UnitIconEntry was built.
        int slot = (int)args[SlotText];
        if (slot == _slotIndex)
        {
            string id = (string)args[UnitIdText];
            SetSelectedId(id);

            if (CurrentEntry != null)
            {
                UnitIconEntry unitIconEntry = CurrentEntry.GetComponent<UnitIconEntry>();
                if (unitIconEntry != null)
                {
                    string entityKey = (string)args[UnitKeyText];
                    unitIconEntry.OverrideKey(entityKey);

                    int entityGrade = (int)args[UnitGradeText];
                    unitIconEntry.OverrideGrade(entityGrade, entityGrade);

                    int entityLevel = (int)args[UnitLevelText];
                    unitIconEntry.OverrideLevel(entityLevel);
                }
            }
        }
    }

    void SetSelectedId(string id)
    {
        // An equal id leaves the current child in place, so repeated events for the same unit do
        // not rebuild it.
        if (!id.Equals(_selectedId))
        {
            if (CurrentEntry != null)
            {
                Object.Destroy(CurrentEntry);
            }

            _selectedId = id;

            if (string.IsNullOrEmpty(_selectedId))
            {
                if (EmptyPrefab != null)
                {
                    CurrentEntry = Object.Instantiate(EmptyPrefab, PortraitSlot.transform);
                }
            }
            else
            {
                if (UnitIconPrefab != null)
                {
                    CurrentEntry = Object.Instantiate(UnitIconPrefab, PortraitSlot.transform);
                    if (CurrentEntry != null)
                    {
                        UnitIconEntry unitIconEntry = CurrentEntry.GetComponent<UnitIconEntry>();
                        if (unitIconEntry != null)
                        {
                            unitIconEntry.SetEntityId(_selectedId);
                        }
                    }
                }
            }
        }
    }

    public void OnClick()
    {
        // Sends the slot index under "Slot", which OnClickSelectedUnit uses to clear that slot.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.TeamSetupScreenClickSelectedUnit, SlotText, _slotIndex);
    }
}
