/*
 * One selectable row in the collection popup: SetId stores an entity id and spawns an icon for it,
 * and clicking makes that entity the player's current unit, then queues a collection-screen
 * refresh followed by a popup close.
 */
using Prilalio.Events;
using UnityEngine;

public class PowerUpScreenCollectionPopupUnitEntry: MonoBehaviour
{
    public UnitIconEntry UnitIconPrefab;
    public GameObject UnitSlot;

    private string _id = string.Empty;

    public void SetId(string id)
    {
        _id = id;
        if (UnitIconPrefab != null && UnitSlot != null)
        {
            var entry = Instantiate(UnitIconPrefab, UnitSlot.transform);
            if (entry != null)
            {
                entry.SetEntityId(_id);
            }
        }
    }

    public void OnClick()
    {
        GameData.Player.CurrentUnit = _id;
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CollectionScreenUpdateEntityId);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ClosePopup);
    }
}
