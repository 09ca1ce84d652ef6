/*
 * Shows one drop-table reward inside Slot. SetRewardType stores the reward type and entity key and
 * then rebuilds. A Tank type puts a unit icon in Slot, a Scroll type puts a blueprint entry there,
 * and any other type leaves Slot empty. Each rebuild first destroys the object made by the
 * previous one, so the entry holds at most one reward visual at a time.
 */
using UnityEngine;

public class CampaignSelectRewardEntry : MonoBehaviour
{
    //=============================================================
    // Public Variables
    //=============================================================
    public UnitIconEntry TankReward;
    public BlueprintEntry BlueprintReward;
    public GameObject Slot;

    //=============================================================
    // Private Variables
    //=============================================================
    private DropTableRewardType _rewardType;
    private string _entityKey;

    /// <summary>
    /// The single object made by the last Populate; Clear destroys it so repeated calls don't stack
    /// icons.
    /// </summary>
    private GameObject _rewardInstance;

    //=============================================================
    // Public Functions
    //=============================================================
    public void SetRewardType(DropTableRewardType rewardType, string entityKey)
    {
        _rewardType = rewardType;
        _entityKey = entityKey;
        // Rebuilds at once, so both values must be set before Populate reads them.
        Populate();
    }

    //=============================================================
    // Private Functions
    //=============================================================
    public void Populate()
    {
        // Clear runs even when Slot is null, so the old reward is removed either way.
        Clear();

        if (Slot != null)
        {
            // Reward types other than Tank and Scroll leave the slot empty.
            if (_rewardType == DropTableRewardType.Tank)
            {
                UnitIconEntry instance = Instantiate(TankReward, Slot.transform);
                if (instance != null)
                {
                    instance.SetEntityKey(_entityKey);
                    _rewardInstance = instance.gameObject;
                }
            }
            else if (_rewardType == DropTableRewardType.Scroll)
            {
                BlueprintEntry instance = Instantiate(BlueprintReward, Slot.transform);
                if (instance != null)
                {
                    // The false flag is forwarded unchanged to BlueprintEntry.SetBlueprintKey.
                    instance.SetBlueprintKey(_entityKey, false);
                    _rewardInstance = instance.gameObject;
                }
            }
        }
    }

    private void Clear()
    {
        Destroy(_rewardInstance);
        // Nulling the field means the next Clear has nothing left to destroy.
        _rewardInstance = null;
    }
}
