/*
 * Shows one unit icon in a level's unit list, built from an explicit key, grade, subgrade and
 * level rather than from a player-owned entity. Initialize stores those values and the caller's
 * list position, then Populate destroys any previous icon and spawns a fresh one under IconSlot
 * with those values applied.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelSelectUnitEntry : MonoBehaviour
{
    public UnityEngine.GameObject IconSlot;
    public UnitIconEntry IconPrefab;

    private string _entityKey;
    private int _grade;
    private int _subgrade;
    private int _level;

    /// <summary>
    /// Position supplied by the caller, exposed read-only through Index.
    /// </summary>
    private int _index;
    
    private List<GameObject> _instances = new List<GameObject>();

    public int Index
    {
        get { return _index; }
    }

    public void Initialize(string entityKey, int grade, int subgrade, int level, int index)
    {
        _entityKey = entityKey;
        _grade = grade;
        _subgrade = subgrade;
        _level = level;

        _index = index;

        Populate();
    }

    public void Populate()
    {
        // Removes the earlier icon so calling Initialize again replaces the icon instead of adding
        // a second one.
        Clear();
        
        if (IconPrefab != null)
        {
            var iconInstance = UnityEngine.Object.Instantiate(IconPrefab, IconSlot.transform);
            if (iconInstance != null)
            {
                _instances.Add(iconInstance.gameObject);
                iconInstance.OverrideKeyGradeLevel(_entityKey, _grade, _subgrade, _level);
            }
        }
        
    }

    private void Clear()
    {
        foreach (GameObject instance in _instances)
        {
            Destroy(instance);
        }
        _instances.Clear();
    }
}
