/*
 * Shows the blueprint sprite of the scroll selected through SummonScreenSelectScroll, hiding the
 * image while no matching scroll data exists. Start subscribes and populates once, before any
 * selection arrives.
 */
using System.Collections.Generic;
using Prilalio.Events;
using Simulation;
using UnityEngine;
using UnityEngine.UI;

public class SummonScreenSelectedBlueprint : MonoBehaviour
{
    public Image BlueprintImage;
    
    private string _selectedScrollKey = string.Empty;
    
    private void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, OnSelectScroll);
        
        Populate();
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, OnSelectScroll);
    }

    public void OnSelectScroll(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _selectedScrollKey = (string)args[SummonScreen.ScrollKeyString];
        Populate();
    }

    private void Populate()
    {
        // Clear nulls the sprite and hides the image, so the previous scroll's art never lingers
        // when a lookup fails.
        Clear();

        ScrollData scrollData = GameData.Content.GetData<ScrollData>(_selectedScrollKey);
        if (scrollData != null)
        {
            if (BlueprintImage != null)
            {
                // The sprite is looked up with the scroll key itself, so each scroll's key must
                // also name its sprite asset.
                Sprite sprite = AssetLoader.Instance.GetAssetByKey<Sprite>(_selectedScrollKey);
                BlueprintImage.sprite = sprite;
                BlueprintImage.gameObject.SetActive(true);
            }
        }
    }

    private void Clear()
    {
        if (BlueprintImage != null)
        {
            BlueprintImage.sprite = null;
            BlueprintImage.gameObject.SetActive(false);
        }
    }
}
