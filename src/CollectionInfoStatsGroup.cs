using System.Collections.Generic;
using UnityEngine;

using Simulation;

/// <summary>
/// Lays out one entry per stat definition: HP in its own container and the rest split into two
/// columns by OrderIndex.
/// </summary>
public class CollectionInfoStatsGroup : MonoBehaviour
{
    [Header("Containers")]
    public GameObject HPStatContainer;
    public GameObject StatsLeftContainer;
    public GameObject StatsRightContainer;

    [Header("Objects")]
    public GameObject RightColumnEmptyStatFiller;

    [Header("Prefabs")]
    public GameObject StatPrefab;

    private Dictionary<Stat, GameObject> _entityStats = new Dictionary<Stat, GameObject>();

    public void Initialize()
    {
        Clear();

        if (StatPrefab != null)
        {
            Dictionary<string, StatData> allStats = GameData.Content.GetAllData<StatData>();
            // Left column cutoff. For example, with 9 stats the cutoff is 5, so OrderIndex 0 to 4
            // go left and the rest go right.
            int columnSpot = ((allStats.Count / 2) + 1); // number of stats we want on column 1, not including HP
            foreach (KeyValuePair<string, StatData> entry in allStats)
            {
                GameObject instance = null;

                // HP is checked first, so it never lands in a column whatever its OrderIndex.
                if (entry.Value.StatEnum.Equals(Stat.HP))
                {
                    // For the HP Stat, put it in the container. 
                    instance = Instantiate(StatPrefab, HPStatContainer.transform);
                }
                else if (entry.Value.OrderIndex < columnSpot)
                {
                    // The only way to really have work on multiple container types (horizonal, vertical)
                    // is to give each child stat a horizonal layout container and let that do the final
                    // positioning of the stat groups.
                    instance = Instantiate(StatPrefab, StatsLeftContainer.transform);
                }
                else
                {
                    instance = Instantiate(StatPrefab, StatsRightContainer.transform);
                }

                if (instance != null)
                {
                    // Add throws if two definitions share a StatEnum, so each stat may be defined
                    // only once.
                    _entityStats.Add(entry.Value.StatEnum, instance);

                    CollectionInfoTankStatEntry statEntry = instance.GetComponent<CollectionInfoTankStatEntry>();
                    if (statEntry != null)
                    {
                        statEntry.Initialize(entry.Value);
                    }
                }
            }

            // We need to clean up the OrderIndex because the instances are adding themselfs in 
            // random order.
            foreach (KeyValuePair<Stat, GameObject> entry in _entityStats)
            {
                CollectionInfoTankStatEntry statEntry = entry.Value.GetComponent<CollectionInfoTankStatEntry>();
                if (statEntry != null)
                {
                    // Reorders each entry within its own container by OrderIndex. Right column
                    // entries are offset by the cutoff so they start at position 0 there.
                    int siblingIndex = statEntry.OrderIndex;
                    if (!entry.Key.Equals(Stat.HP) && siblingIndex >= columnSpot)
                    {
                        siblingIndex -= columnSpot;
                    }
                    statEntry.transform.SetSiblingIndex(siblingIndex);
                }
            }

            // Move 'filler' to last spot
            if (RightColumnEmptyStatFiller != null)
            {
                // Must run after the reordering above, or SetSiblingIndex could push the filler
                // out of the last spot.
                RightColumnEmptyStatFiller.transform.SetAsLastSibling();
            }
        }
    }

    public void Populate(PlayerData_Entity playerEntity, EntityData entityData)
    {
        if (playerEntity != null && entityData != null)
        {
            // We need to scale the CON stat to display the HP stat correctly
            GameObject HPstatObject;
            if (_entityStats.TryGetValue(Stat.HP, out HPstatObject))
            {
                if (HPstatObject != null)
                {
                    CollectionInfoTankStatEntry statEntry = HPstatObject.GetComponent<CollectionInfoTankStatEntry>();
                    if (statEntry != null)
                    {
                        // HP is not read from BaseStats. It is derived from CON scaled by level
                        // and grade.
                        int scaledCON = ScalingHelpers.GetScaledStat(Stat.CON, Simulation.EntityHelpers.GetStatBaseValue(Stat.CON, entityData), playerEntity.Level, playerEntity.Grade);
                        int healthValue = Simulation.CombatHelpers.GetHealthFromConstitution(scaledCON);
                        statEntry.Populate(healthValue, 0);
                    }
                }
            }

            // fill in the rest of stats
            foreach (KeyValuePair<Stat, int> entry in entityData.BaseStats)
            {
                GameObject statObject;
                if (_entityStats.TryGetValue(entry.Key, out statObject))
                {
                    CollectionInfoTankStatEntry statEntry = statObject.GetComponent<CollectionInfoTankStatEntry>();
                    if (statEntry != null)
                    {
                        int scaledStat = ScalingHelpers.GetScaledStat(entry.Key, entry.Value, playerEntity.Level, playerEntity.Grade);
                        statEntry.Populate(scaledStat, 0);
                    }
                }
            }
        }
    }

    private void Clear()
    {
        foreach (KeyValuePair<Stat, GameObject> entry in _entityStats)
        {
            Destroy(entry.Value);
        }
        _entityStats.Clear();
    }
}
