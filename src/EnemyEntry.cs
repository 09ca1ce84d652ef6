/*
 * Wraps one spawned unit icon for an enemy row: Initialize instantiates the icon prefab under
 * UnitIconParent and keeps its UnitIconEntry, and the Set methods forward level, grade and key
 * overrides to that entry.
 */
using Prilalio.Localization;
using UnityEngine;

public class EnemyEntry : MonoBehaviour
{
    public GameObject UnitIconParent;
    public GameObject UnitIconPrefab;

    /// <summary>
    /// Stays null if Initialize was never called or the prefab has no UnitIconEntry; every setter
    /// then does nothing.
    /// </summary>
    private UnitIconEntry _unitIconEntry;

    public void Initialize()
    {
        // Add the EnemyUnitIcon.
        if (UnitIconParent != null && UnitIconPrefab != null)
        {
            GameObject unitObject = Instantiate(UnitIconPrefab, UnitIconParent.transform);
            if (unitObject != null)
            {
                UnitIconEntry unitEntry = unitObject.GetComponent<UnitIconEntry>();
                if (unitEntry != null)
                {
                    _unitIconEntry = unitEntry;
                }
            }
        }
    }

    public void SetLevel(int level)
    {
        if (_unitIconEntry != null)
        {
            _unitIconEntry.OverrideLevel(level);
        }
    }

    public void SetGrade(int grade, int subgrade)
    {
        if (_unitIconEntry != null)
        {
            _unitIconEntry.OverrideGrade(grade, subgrade);
        }
    }

    public void SetKey(string key)
    {
        if (_unitIconEntry != null)
        {
            _unitIconEntry.OverrideKey(key);
        }
    }
}
