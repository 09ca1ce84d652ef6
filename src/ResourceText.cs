/*
 * Shows the stored amount of the resource named by ResourceKey, or ??? when the player has no such
 * resource. It refreshes on Start and on every OnPlayerDataChanged call, whatever flags are
 * passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceText: MonoBehaviour
{
    public Text AmountText;
    public string ResourceKey;

    void Start ()
    {
        UpdateAmount();
    }
    
    public void OnPlayerDataChanged(PlayerData.DataTypeFlag flags)
    {
        UpdateAmount();
    }

    public void UpdateAmount()
    {
        if (AmountText != null)
        {
            var amountString = "???";
            var playerResource = GameData.Player.GetResourceData(ResourceKey);
            if (playerResource != null)
            {
                amountString = playerResource.Amount.ToString();
            }
            AmountText.text = amountString;
        }
    }
}
