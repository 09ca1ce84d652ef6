/*
 * Fills the summon result panel for one new entity. The panel holds an info group instance, a
 * title group, a rotatable visualization and the shared SummonScreenOpen controls for summoning
 * again from the same scroll. SummonScreen calls Initialize on show and Clear on hide, which
 * create and destroy the visualization; SetEntityId in between fills everything through Populate.
 * Pointer events arrive from SummonViewEntityDrag and are forwarded to the visualization while it
 * exists. OnClickOpenNew queues another OpenScroll carrying the SummonAgain trigger.
 */
using System;
using System.Collections.Generic;
using Prilalio.Events;
using Prilalio.Json;
using Simulation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class SummonScreenTankInfo : MonoBehaviour
{
    public CollectionInfoTankInfoGroup InfoPrefab;
    
    public GameObject InfoContainer;
    
    public CollectionInfoEntityVisualization EntityVisualization;

    public CollectionInfoTitleGroup TitleGroup;

    public Text ScrollNumber;

    public SummonScreenOpen OpenNew;

    private string _entityId;

    private string _selectedScrollKey;

    private CollectionInfoEntityVisualization _visualization;

    /// <summary>
    /// Info group objects made by Populate; Internal_Clear destroys and forgets them, so
    /// repopulating never stacks copies.
    /// </summary>
    private List<GameObject> _instances = new List<GameObject>();

    public void Initialize()
    {
        // Spawned at the origin and kept hidden until ShowEntity(true) is called.
        _visualization = Instantiate(EntityVisualization, Vector3.zero, Quaternion.identity);
        if (_visualization != null)
        {
            _visualization.gameObject.SetActive(false);
        }
    }
    
    public void Clear()
    {
        Internal_Clear();
        
        if (_visualization != null)
        {
            Destroy(_visualization.gameObject);
            _visualization = null;
        }
    }
    
    public void DragEntityView(PointerEventData eventData)
    {
        if (_visualization != null)
        {
            _visualization.OnDrag(eventData);
        }
    }
    
    public void EndDragEntityView(PointerEventData eventData)
    {
        if (_visualization != null)
        {
            _visualization.OnEndDrag(eventData);
        }
    }
    
    public void PointerDownEntityView(PointerEventData eventData)
    {
        if (_visualization != null)
        {
            _visualization.OnPointerDown(eventData);
        }
    }

    public void PointerUpEntityView(PointerEventData eventData)
    {
        if (_visualization != null)
        {
            _visualization.OnPointerUp(eventData);
        }
    }

    public void SetEntityId(string entityId, string selectedScrollKey)
    {
        _entityId = entityId;
        _selectedScrollKey = selectedScrollKey;
        Populate();
    }
    
    public void Populate()
    {
        Internal_Clear();

        // update entity info
        if (InfoPrefab != null && InfoContainer != null)
        {
            // One info group per Populate call, parented under InfoContainer and recorded for
            // later destruction.
            var instance = Instantiate(InfoPrefab, InfoContainer.transform);
            if (instance != null)
            {
                _instances.Add(instance.gameObject);
                instance.Initialize();
                instance.SetEntityId(_entityId);
            }
        }

        if (OpenNew != null)
        {
            // Points the embedded summon controls at the scroll just opened so its remaining count
            // and cost update.
            OpenNew.SetScrollKey(_selectedScrollKey);
        }

        {
            // If the entity or its content data is missing, the visualization and title keep their
            // previous contents.
            PlayerData_Entity playerEntityData = GameData.Player.GetEntityData(_entityId);
            if (playerEntityData != null)
            {
                EntityData entityData = GameData.Content.GetData<EntityData>(playerEntityData.Key);
                if (entityData != null)
                {
                    if (_visualization != null)
                    {
                        // The element string from content data is converted to the element value
                        // the visualization expects.
                        _visualization.SetEntity(entityData.Key, EnumHelpers.GetElementFromString(entityData.ElementKey));
                    }
                    
                    if (TitleGroup != null)
                    {
                        TitleGroup.Populate(playerEntityData, entityData);
                    }
                }
            }
        }
        PopulateOpenNewButton();

    }
    
    public void PopulateOpenNewButton()
    {
    }

    public void OnClickOpenNew()
    {
        // Hides the current tank before the next summon animation starts.
        ShowEntity(false);

        var scrollDatas = GameData.Player.GetAllScrolls();
        string foundId = string.Empty;

        foreach (var kvp in scrollDatas)
        {
            // Same lookup as SummonScreenOpen.OnClickSummon: the first unused scroll with the
            // selected key. Nothing is queued when none is left.
            if (kvp.Value.Key.Equals(_selectedScrollKey) && !kvp.Value.Used)
            {
                foundId = kvp.Value.Id;
                break;
            }
        }

        if (!string.IsNullOrEmpty(foundId))
        {
            var openArgs = new Dictionary<string, object>();
            openArgs["scrollId"] = foundId;
            // SummonScreen.OnOpenScroll fires this trigger instead of its default StartSummon.
            openArgs[SummonScreen.OpenScrollAnimationTrigger] = "SummonAgain";
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.OpenScroll, openArgs);
        }
    }

    public void OnClickContinueButton()
    {
        ShowEntity(false);
        // Destroys the info group but keeps the visualization, which lives until Clear.
        Internal_Clear();
    }
    
    public void Internal_Clear()
    {
        foreach (var instance in _instances)
        {
            Destroy(instance);
        }
        _instances.Clear();
    }

    public void ShowEntity(bool shouldShow)
    {
        if (_visualization != null)
        {
            _visualization.gameObject.SetActive(shouldShow);
        }
    }
}
