/*
 * Represents one owned unit in the team setup collection list. TeamSetupScreen.Populate calls
 * SetId, which stores the entity id and spawns a UnitIconEntry for it under PortraitSlot, and
 * SetSelected toggles the marker shown while that unit fills a slot. A click queues
 * TeamSetupScreenClickCollectionUnit with the id under the "Id" key that OnClickCollectionUnit
 * reads.
 */
using Prilalio.Events;
using UnityEngine;


public class TeamSetupScreenCollectionUnitEntry : MonoBehaviour
{
    public const string UnitIdText = "Id";

    public GameObject UnitIconPrefab;
    public GameObject PortraitSlot;
    public GameObject SelectedIcon;
    
    /// <summary>
    /// Empty until SetId runs, so a click before then queues an empty id.
    /// </summary>
    private string _id = string.Empty;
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

    public string EntityId
    {
        get { return _id; }
    }

    void Start()
    {

    }

    void OnDestroy()
    {

    }

    public void OnClick()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.TeamSetupScreenClickCollectionUnit, UnitIdText, _id);
    }
    
    public void SetId(string id)
    {
        _id = id;

        if (UnitIconPrefab != null)
        {
            GameObject instance = Object.Instantiate(UnitIconPrefab, PortraitSlot.transform);
            if (instance != null)
            {
                UnitIconEntry unitIconEntry = instance.GetComponent<UnitIconEntry>();
                if (unitIconEntry != null)
                {
                    unitIconEntry.SetEntityId(_id);
                }
            }
        }
    }

    public void SetSelected(bool selected)
    {
        if (SelectedIcon != null)
        {
            SelectedIcon.SetActive(selected);
        }
    }
}
