/*
 * Shows the selected scroll's name and grade range, refreshing whenever a SummonScreenSelectScroll
 * event carries a new key under SummonScreen.ScrollKeyString. Start subscribes and fills the texts
 * once, before any selection arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Prilalio.Events;
using Prilalio.Json;
using Simulation;

public class SummonScreenHeader : MonoBehaviour
{
    public Text TitleText;
    public Text DescriptionText;

    /// <summary>
    /// Filled with MinGrade and MaxGrade; a scroll with 3 and 5 reads "Construct a 3 to 5 star
    /// tank".
    /// </summary>
    private const string DescriptionString = "Construct a {0} to {1} star tank";
    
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
        // Clear runs first, so both texts stay "???" when the key matches no scroll data.
        Clear();

        ScrollData scrollData = GameData.Content.GetData<ScrollData>(_selectedScrollKey);
        if (scrollData != null)
        {
            if (TitleText != null)
            {
                TitleText.text = scrollData.Name;
            }

            if (DescriptionText != null)
            {
                DescriptionText.text = string.Format(DescriptionString, scrollData.MinGrade, scrollData.MaxGrade);
            }
        }
    }

    private void Clear()
    {
        if (TitleText != null)
        {
            TitleText.text = "???";
        }
        
        if (DescriptionText != null)
        {
            DescriptionText.text = "???";
        }
    }
}
