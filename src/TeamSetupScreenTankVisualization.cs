/*
 * Shows the units chosen for each team slot as tank models dropped into the scene, with a floating
 * name tag per slot. A TeamSetupScreenSetSelectedUnit event carries a slot index and an entity id,
 * and SetUnit then replaces, keeps or clears that slot's tank and tag. Slots, UISlots and the
 * per-slot arrays share one index per slot, and Start sizes the arrays from Slots. SetNameTagGroup
 * must be called before units arrive for tags to be created. SetNumberOfSlots controls how many
 * parking lots are visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Prilalio.Events;

public class TeamSetupScreenTankVisualization : MonoBehaviour
{
    public TeamSetupScreenTankVisualizationClickableArea[] Slots;
    public GameObject[] UISlots;
    public GameObject[] ParkingLots;
    public GameObject NameTagPrefab;

    /// <summary>
    /// Entity id held by each slot; an empty string marks an empty slot.
    /// </summary>
    private string[] _selectedIds = null;
    private GameObject[] _unitInstances = null;
    private GameObject[] _nameTagInstances = null;
    private GameObject _nameTagGroup = null;
    private int _nbrSlots;

    void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TeamSetupScreenSetSelectedUnit, OnSetSelectedUnit);

        _selectedIds = new string[Slots.Length];
        _unitInstances = new GameObject[Slots.Length];
        _nameTagInstances = new GameObject[Slots.Length];
    }

    void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TeamSetupScreenSetSelectedUnit, OnSetSelectedUnit);

        // Destroys the spawned tanks and tags of every slot along with this component.
        ClearAllUnits();
    }
	
    public void SetNumberOfSlots(int nbrSlots)
    {
       
        _nbrSlots = nbrSlots;
        
        UpdateParkingLotVisibility();
    }

    public void SetNameTagGroup(GameObject nameTagGroup)
    {
        _nameTagGroup = nameTagGroup;
    }

    private void OnSetSelectedUnit(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // The event must carry an int under Slot and a string under Id; the casts throw otherwise.
        int slot = (int)args["Slot"];
        string entityId = (string)args["Id"];

        SetUnit(slot, entityId);
    }

    private void SetUnit(int slot, string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            ClearUnit(slot);
        }
        else if (!id.Equals(_selectedIds[slot]))
        {
            if ((_unitInstances[slot] != null) || (_nameTagInstances[slot] != null))
            {
                ClearUnit(slot);
            }

            // If loading fails, the slot stores null but still records the id, so the same id is
            // not loaded again until the slot is cleared.
            _unitInstances[slot] = LoadUnit(id, Slots[slot]);
            _nameTagInstances[slot] = CreateNameTag(id, UISlots[slot]);
            _selectedIds[slot] = id;
        }
    }

    private GameObject LoadUnit(string id, TeamSetupScreenTankVisualizationClickableArea parent)
    {
        GameObject tankInstance = null;

        PlayerData_Entity entityData = GameData.Player.GetEntityData(id);
        if (entityData != null)
        {
            EntityData data = GameData.Content.GetData<EntityData>(entityData.Key);
            if (data != null)
            {
                GameObject prefab = EntityVisualization.GetTankPrefab(data.Key);
                if (prefab != null)
                {
                    // The tank is parented to the slot's animated locator at local zero, so it
                    // follows the drop animation. Without a locator, no tank is created.
                    Animator locator = parent.DropAnimationLocator;
                    if (locator != null)
                    {
                        // Drop it from above
                        locator.Play("DropAnimation");

                        GameObject animObject = locator.gameObject;
                        if (animObject != null)
                        {
                            tankInstance = GameObject.Instantiate(prefab, animObject.transform);
                            if (tankInstance != null)
                            {
                                tankInstance.transform.localPosition = Vector3.zero;

                                Tank t = tankInstance.GetComponent<Tank>();
                                if (t != null)
                                {
                                    t.SetElement(EnumHelpers.GetElementFromString(data.ElementKey));
                                }
                            }
                        }
                    }

                    // Dust on impact
                    VFXBase dustVfx = EntityVisualizationHelpers.LoadVFXOrPlaceholder("GroundImpactDust");
                    // The dust effect is spawned under the slot whenever a prefab was found, even
                    // without a locator. It is not tracked, so ClearUnit does not remove it.
                    if (dustVfx != null)
                    {
                        VFXBase projectedVFX = GameObject.Instantiate(dustVfx, parent.transform);
                    }
                }
            }
        }

        return tankInstance;
    }

    private GameObject CreateNameTag(string id, GameObject anchor)
    {
        GameObject nameTag = null;
        if ((NameTagPrefab != null) && (_nameTagGroup != null))
        {
            // Tags live under the shared tag group and follow their UI slot through the anchor.
            nameTag = GameObject.Instantiate(NameTagPrefab, _nameTagGroup.transform);

            if (nameTag != null)
            {
                TeamSetupNameTag tag = nameTag.GetComponent<TeamSetupNameTag>();
                if (tag != null)
                {
                    tag.SetAnchorObject(anchor);
                    tag.SetEntityId(id);
                }
            }
        }

        return nameTag;
    }

    private void ClearAllUnits()
    {
        for (int i = 0; i < Slots.Length; ++i)
        {
            ClearUnit(i);
        }
    }

    private void ClearUnit(int slotIdx)
    {
        if (_unitInstances[slotIdx] != null)
        {
            Destroy(_unitInstances[slotIdx]);
            _unitInstances[slotIdx] = null;
        }
        if (_nameTagInstances[slotIdx] != null)
        {
            Destroy(_nameTagInstances[slotIdx]);
            _nameTagInstances[slotIdx] = null;
        }
        // Set to an empty string rather than null, so the next Equals check in SetUnit compares
        // against a non-null value.
        _selectedIds[slotIdx] = string.Empty;
    }

    private void UpdateParkingLotVisibility()
    {
        for(int i = 0; i < ParkingLots.Length; i++)
        {
            if(ParkingLots[i] != null)
            {
                // The first _nbrSlots lots are shown: with 3 slots and 5 lots, indices 0 to 2 are
                // active and 3 and 4 are hidden.
                ParkingLots[i].SetActive(i < _nbrSlots);
            }
        }
    }
}
