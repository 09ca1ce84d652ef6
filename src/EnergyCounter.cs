/*
 * Shows the player's ENERGY_PVE amount, its maximum from content data and the time until the next
 * point, refreshing every frame. Clicking toggles the timer label, which hides itself after
 * SecondsBeforeHidingTime. Start looks up both resource records, hides the timer and runs Update
 * once so the labels are filled before the first frame. When either record is missing, Update
 * shows dashes instead. Each change in the energy value queues a PlayerDataChanged event flagged
 * as Energy.
 */
using Prilalio.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EnergyCounter : MonoBehaviour, IPointerClickHandler
{
    public Text CurrentEnergyAmountText;
    public Text MaxEnergyAmountText;
    public Text RemainingTimeText;
    public float SecondsBeforeHidingTime;
    
    private PlayerData_Resource _playerResourceData;
    private ResourceData _resourceData;
    /// <summary>
    /// Starts at -1 so the first Update sees a change for any energy other than -1, and queues the
    /// data-changed event once at startup.
    /// </summary>
    private float _oldEnergyAmount = -1;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (RemainingTimeText != null)
        {
            if (!RemainingTimeText.gameObject.activeInHierarchy)
            {
                RemainingTimeText.gameObject.SetActive(true);
                // The scheduled hide is cancelled when the label is closed by hand; without that,
                // a pending call from an earlier click could cut a later showing short.
                Invoke("HideRemainingTime", SecondsBeforeHidingTime);
            }
            else
            {
                RemainingTimeText.gameObject.SetActive(false);
                CancelInvoke("HideRemainingTime");
            }
        }
    }
    
    private void HideRemainingTime()
    {
        if (RemainingTimeText != null)
        {
            RemainingTimeText.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        _playerResourceData = GameData.Player.GetResourceData("ENERGY_PVE");
        _resourceData = GameData.Content.GetData<ResourceData>("ENERGY_PVE");
        if (RemainingTimeText != null)
        {
            RemainingTimeText.gameObject.SetActive(false);
        }
        Update();
    }

    private void Update()
    {
        if (_playerResourceData != null && _resourceData != null)
        {
            var maxEnergy = _resourceData.BaseMaxAmount;
            if (MaxEnergyAmountText != null)
            {
                MaxEnergyAmountText.text = maxEnergy.ToString();
            }
            int remainingTimeMinutes;
            int remainingTimeSeconds;
            var energy = GameData.Player.GetCurrentEnergy(out remainingTimeMinutes, out remainingTimeSeconds);
            if (_oldEnergyAmount != energy)
            {
                _oldEnergyAmount = energy;
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PlayerDataChanged, "dirtyFlags", PlayerData.DataTypeFlag.Energy);
            }

            if (CurrentEnergyAmountText != null)
            {
                CurrentEnergyAmountText.text = energy.ToString();
            }
            if (RemainingTimeText != null)
            {
                if (energy < maxEnergy)
                {
                    // Minutes are unpadded and seconds take two digits, so 4 minutes 7 seconds
                    // shows as 4:07.
                    RemainingTimeText.text = string.Format("{0:0}:{1:00}", remainingTimeMinutes, remainingTimeSeconds);
                }
                else
                {
                    // At or above the maximum nothing is regenerating, so the timer reads 0:00.
                    RemainingTimeText.text = string.Format("{0:0}:{1:00}", 0, 0);
                }
            }
        }
        else
        {
            if (MaxEnergyAmountText != null)
            {
                MaxEnergyAmountText.text = "-";
            }
            if (CurrentEnergyAmountText != null)
            {
                CurrentEnergyAmountText.text = "-";
            }
            if (RemainingTimeText != null)
            {
                RemainingTimeText.text = string.Empty;
            }
        }
    }
}
