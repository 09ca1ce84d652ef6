/*
 * Builds a popup that lists every StatData. Populate ignores its arguments, destroys the previous
 * rows, creates one row per stat under StatContainer and then moves each row to the sibling index
 * given by its stat's OrderIndex.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatsInfoPopup : Popup
{
    public GameObject StatContainer;
    public GameObject StatEntry;

    private List<GameObject> _instances = new List<GameObject>();

    public override void Populate(Dictionary<string, object> args)
    {
        Clear();

        if (StatContainer != null && StatEntry != null)
        {
            // GetAllData may return null here, and then no rows are built.
            Dictionary<string, StatData> allStats = GameData.Content.GetAllData<StatData>();
            if (allStats != null)
            {
                foreach (KeyValuePair<string, StatData> entry in allStats)
                {
                    GameObject instance = Instantiate(StatEntry, StatContainer.transform);
                    if (instance != null)
                    {
                        _instances.Add(instance);

                        StatInfoEntry statEntry = instance.GetComponent<StatInfoEntry>();
                        if (statEntry != null)
                        {
                            statEntry.Populate(entry.Value);
                        }
                    }
                }
            }

            // We need to clean up the OrderIndex because the instances are adding themselfs in 
            // random order.
            foreach (var instance in _instances)
            {
                // Rows without a StatInfoEntry component stay where they were created.
                StatInfoEntry statEntry = instance.GetComponent<StatInfoEntry>();
                if (statEntry != null)
                {
                    instance.transform.SetSiblingIndex(statEntry.OrderIndex);
                }
            }
        }

       
    }

    /// <summary>
    /// Destroys every row from the previous Populate so rows do not pile up across openings.
    /// </summary>
    private void Clear()
    {
        foreach (var instance in _instances)
        {
            Destroy(instance);
        }
        _instances.Clear();
    }
}
