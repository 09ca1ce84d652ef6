/*
 * Keeps a static registry of instances and lets callers create or destroy each instance's prefab
 * children in one sweep. Start and Update both register the instance, and ExecuteInEditMode lets
 * this happen outside play mode too. OnDestroy removes the children and unregisters. PopulateAll
 * and DepopulateAll walk the registry, and a flag stops repeated Populate calls from adding
 * duplicates until Depopulate clears it.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class AutoPopulate : MonoBehaviour
{
    private static List<AutoPopulate> _autoPopulates = new List<AutoPopulate>();

    public GameObject[] PopulationPrefabs;

    private bool _populated;
    private List<GameObject> _population = new List<GameObject>();

    void Start()
    {
        AddToAutoPopulateWatch();
    }
        
    void Update()
    {
        AddToAutoPopulateWatch();
    }

    void OnDestroy()
    {
        Depopulate();
        _autoPopulates.Remove(this);
    }

    private void AddToAutoPopulateWatch()
    {
        if (!_autoPopulates.Contains(this))
        {
            _autoPopulates.Add(this);
        }
    }

    private bool Populate()
    {
        bool result = false;
        if(!_populated)
        {
            foreach(GameObject populationPrefab in PopulationPrefabs)
            {
                GameObject population = Instantiate(populationPrefab, transform) as GameObject; // instantiate this child node under the parent
                _population.Add(population);
                result = true;
            }
        }

        // The flag is set even when PopulationPrefabs is empty, so the result stays false and
        // later calls do nothing until Depopulate runs.
        _populated = true;

        return result;
    }

    private void Depopulate()
    {
        foreach(var population in _population)
        {
            DestroyImmediate(population);
        }

        _population.Clear();

        _populated = false;
    }

    public static void PopulateAll()
    {
        foreach(var autoPopulate in _autoPopulates)
        {
            autoPopulate.Populate();
        }
    }

    public static void DepopulateAll()
    {
        // Looping over a copy keeps enumeration valid if the registry changes during the loop.
        foreach (var autoPopulate in new List<AutoPopulate>(_autoPopulates))
        {
            autoPopulate.Depopulate();
        }
    }


}
