/*
 * One clickable unit tile in a material-selection list. SetId stores a player entity id and spawns
 * a unit icon for it in the portrait slot. A click queues an event carrying that id under the "Id"
 * key. SetSelected and SetMaterial only toggle the two overlay icons; the tile keeps no selection
 * state of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Prilalio.Events;

public class CharacterCollectionMaterialUnitEntry : MonoBehaviour, IPointerClickHandler {

    public GameObject UnitIconPrefab;
    public GameObject PortraitSlot;

    public GameObject SelectedIcon;
    public GameObject MaterialIcon;

    public const string UnitIdText = "Id";

    /// <summary>
    /// Starts empty, so a click before SetId sends an empty id.
    /// </summary>
    private string _id = string.Empty;
    private int _slotIndex;

    public int SlotIndex
    {
        get { return _slotIndex; }
        set { _slotIndex = value; }
    }

    void Start()
    {
    }

    void OnDestroy()
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CharacterCollectionScreenClickMaterialUnit, UnitIdText, _id);
    }

    public void SetId(string id)
    {
        _id = id;

        //Setup the icon slot
        if(UnitIconPrefab != null)
        {
            // PortraitSlot must be assigned whenever the prefab is; the icon is parented under it
            // and shows the same entity as this tile.
            GameObject unitIconInstance = Instantiate(UnitIconPrefab, PortraitSlot.transform);
            if(unitIconInstance != null)
            {
                UnitIconEntry unitIconEntry = unitIconInstance.GetComponent<UnitIconEntry>();
                if(unitIconEntry != null)
                {
                    unitIconEntry.SetEntityId(_id);
                }
            }
        }
    }

    public void SetSelected(bool selected)
    {
        if(SelectedIcon != null)
        {
            SelectedIcon.SetActive(selected);
        }
    }

    public void SetMaterial(bool material)
    {
        if(MaterialIcon != null)
        {
            MaterialIcon.SetActive(material);
        }
    }
}
