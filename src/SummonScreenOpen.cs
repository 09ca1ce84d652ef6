/*
 * Shows the cost and unused-copy count of the selected scroll. It enables the summon button only
 * when the player holds an unused copy and enough MANA. The key comes from
 * SummonScreenSelectScroll or SetScrollKey, and each change repopulates from current player data.
 * OnClickSummon opens the first matching unused scroll by queuing OpenScroll with its id.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Prilalio.Events;
using Prilalio.Json;
using Simulation;

public class SummonScreenOpen : MonoBehaviour
{
    public Text CostText;

    public Button SummonButton;

    public Text ScrollAmount;

    public Color DefaultColor;

    public Color CantAffordColor;

    private string _selectedScrollKey = string.Empty;

    private void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, OnSelectScroll);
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

    public void SetScrollKey(string scrollKey)
    {
        _selectedScrollKey = scrollKey;
        Populate();
    }

    private void Populate()
    {
        Clear();

        ScrollData scrollData = GameData.Content.GetData<ScrollData>(_selectedScrollKey);
        if (scrollData != null)
        {
            var scrollDatas = GameData.Player.GetAllScrolls();
            // Counts every unused scroll whose Key matches the selection.
            int scrollCount = 0;
            
            foreach (var kvp in scrollDatas)
            {
                if (kvp.Value.Key.Equals(_selectedScrollKey) && !kvp.Value.Used)
                {
                    scrollCount++;
                }
            }

            int scrollCost = scrollData.SummonCost;
            PlayerData_Resource mana = GameData.Player.GetResourceData("MANA");
            
            
            if (SummonButton != null)
            {
                bool interactable = true;
                
                interactable &= scrollCount > 0;
                // A missing MANA resource counts as unaffordable. With a cost of 300 and 250 MANA,
                // the button stays disabled even with scrolls in hand, and the cost text turns
                // CantAffordColor.
                interactable &= mana != null && mana.Amount >= scrollCost;
                
                SummonButton.interactable = interactable;
            }

            if (CostText != null)
            {
                CostText.text = scrollCost.ToString();
                if (mana != null && mana.Amount >= scrollCost)
                {
                    CostText.color = DefaultColor;
                }
                else
                {
                    CostText.color = CantAffordColor;
                }
            }
            
            if (ScrollAmount != null)
            {
                ScrollAmount.text = scrollCount.ToString();
            }
        }
    }

    private void Clear()
    {
        // Clear disables the button first, so a key with no scroll data leaves it non-interactable
        // with "???" texts.
        if (SummonButton != null)
        {
            SummonButton.interactable = false;
        }
        
        if (CostText != null)
        {
            CostText.text = "???";
        }

        if (ScrollAmount != null)
        {
            ScrollAmount.text = "???";
        }
    }


    public void OnClickSummon()
    {
        var scrollDatas = GameData.Player.GetAllScrolls();
        string foundId = string.Empty;
        
        foreach (var kvp in scrollDatas)
        {
            // Takes the first unused match in the collection's iteration order; affordability is
            // not checked here.
            if (kvp.Value.Key.Equals(_selectedScrollKey) && !kvp.Value.Used)
            {
                foundId = kvp.Value.Id;
                break;
            }
        }

        if (!string.IsNullOrEmpty(foundId))
        {
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.OpenScroll, "scrollId", foundId);
            // SummonScreen hides this overlay again when OpenScroll_Completed arrives.
            ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.ShowNetworkActivityOverlay);
        }
    }

    /// <summary>
    /// Ignores the flags and repopulates, so any player data change refreshes the count, the cost
    /// colour and the button.
    /// </summary>
    public void OnPlayerDataChanged(PlayerData.DataTypeFlag flags)
    {
        Populate();
    }
}
