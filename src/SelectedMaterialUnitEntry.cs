/*
 * One selected-material slot on the power-up screen: SetSelectedId swaps in a unit icon for the
 * given id, or shows the empty-slot image for a null or empty id. Clicking queues
 * PowerUpScreenClickSelectedMaterialUnit carrying SlotIndex under the key Slot.
 */
using Prilalio.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectedMaterialUnitEntry: MonoBehaviour, IPointerClickHandler
{
    public Image EmptySlotImage;
    public GameObject UnitIconPrefab;
    public GameObject PortraitSlot;

    public int SlotIndex
    {
        get { return _slotIndex; }
        set { _slotIndex = value; }
    }

    private GameObject CurrentEntry;
    private string _selectedId = "<fnord>";
    private int _slotIndex;

    public const string SlotText = "Slot";

    public void SetSelectedId(string id)
    {
        // A null or empty id always rebuilds the slot; any other id rebuilds it only when it
        // differs from the stored one, so repeating the same id keeps the existing icon.
        if (string.IsNullOrEmpty(id) || !id.Equals(_selectedId))
        {
            if (CurrentEntry != null)
            {
                Destroy(CurrentEntry);
            }
            _selectedId = id;
            if (string.IsNullOrEmpty(_selectedId))
            {
                if (EmptySlotImage != null)
                {
                    EmptySlotImage.gameObject.SetActive(true);
                }
            }
            else
            {
                if (EmptySlotImage != null)
                {
                    EmptySlotImage.gameObject.SetActive(false);
                }
                if (UnitIconPrefab != null)
                {
                    // The prefab is expected to carry a UnitIconEntry; if it does not, the spawned
                    // object stays without an entity id.
                    CurrentEntry = Instantiate(UnitIconPrefab, PortraitSlot.transform);
                    if (CurrentEntry != null)
                    {
                        var iconEntry = CurrentEntry.GetComponent<UnitIconEntry>();
                        if (iconEntry != null)
                        {
                            iconEntry.SetEntityId(_selectedId);
                        }
                    }
                }
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PowerUpScreenClickSelectedMaterialUnit, SlotText, _slotIndex);
    }
}
