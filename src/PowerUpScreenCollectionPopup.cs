/*
 * Fills a popup list with one entry per entity the player owns, sorted by
 * PlayerData_Entity_Sorter, and gives each entry its entity id. Entries spawned by an earlier
 * Populate are destroyed first, so repopulating does not stack duplicates.
 */
using Prilalio.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PowerUpScreenCollectionPopup : Popup
{
    public PowerUpScreenCollectionPopupUnitEntry EntryPrefab;
    public GameObject UnitList;

    /// <summary>
    /// Tracks spawned entries so Clear can destroy them; it is emptied after each clear.
    /// </summary>
    private List<GameObject> _instances = new List<GameObject>();

    public override void Populate(Dictionary<string, object> args)
    {
        Clear();
        if (EntryPrefab != null && UnitList != null)
        {
            var entities = GameData.Player.GetAllEntityData();
            entities.Sort(new PlayerData_Entity_Sorter());
            for (int i = 0; i < entities.Count; ++i)
            {
                var entry = Instantiate(EntryPrefab, UnitList.transform);
                if (entry != null)
                {
                    _instances.Add(entry.gameObject);
                    entry.SetId(entities[i].Id);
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
}
