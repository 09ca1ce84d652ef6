/*
 * Fills the reward popup from a battle-rewards object passed in under the "reward" key. It first
 * hides and resets every slot, then shows either the first unit reward as a spawned icon or, when
 * there are no units, the first scroll with its sprite, name and grade range. Spawned icons are
 * tracked so the next fill or reset destroys them. The OK button queues ClosePopup, which
 * VictoryScreen turns into AcceptLoot.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;
using UnityEngine.UI;

public class RewardPopUp : Popup
{
    /// <summary>
    /// VictoryScreen uses this same key when it queues the popup, so both sides must agree on it.
    /// </summary>
    public static string RewardsArgumentString = "reward";

    public GameObject ScrollLootContainer;
    public Image ScrollLootImage;
    public Text ScrollLootHeaderText;
    public Prilalio.Localization.LocalizedTextDynamic ScrollLootBodyText;

    public GameObject UnitLootContainer;
    public GameObject UnitLootTankIconSlot;
    public UnitIconEntry TankIconPrefab;
    /// <summary>
    /// Icons instantiated by SetRewardData; Clear destroys and empties them.
    /// </summary>
    List<GameObject> _instances = new List<GameObject>();

    #region Popup Implemenation
    public override void Populate(Dictionary<string, object> args)
    {
        object rewardobj = null;
        // A null args or a missing key leaves the popup untouched; a value of another type would
        // fail the cast below.
        if (args != null && args.TryGetValue(RewardsArgumentString, out rewardobj))
        {
            VO_BattleRewards rewards = (VO_BattleRewards)rewardobj;
            SetRewardData(rewards);
        }
    }
    #endregion

    public void SetRewardData(VO_BattleRewards data)
    {
        Clear();

        // Units win over scrolls: if both are present, only the first entity is shown and the
        // scrolls are ignored.
        if (data.Entities != null && data.Entities.Length > 0)
        {
            if (UnitLootContainer != null && TankIconPrefab != null && UnitLootTankIconSlot != null)
            {
                UnitLootContainer.SetActive(true);
                UnitIconEntry newEntry = GameObject.Instantiate(TankIconPrefab, UnitLootTankIconSlot.transform);
                if (newEntry != null)
                {
                    newEntry.SetEntityId(data.Entities[0]);
                    _instances.Add(newEntry.gameObject);
                }
            }
        }
        else if (data.Scrolls != null && data.Scrolls.Length > 0)
        {
            if (ScrollLootContainer != null)
            {
                ScrollLootContainer.SetActive(true);

                if (ScrollLootImage != null)
                {
                    ScrollLootImage.sprite = AssetLoader.Instance.GetAssetByKey<Sprite>(data.Scrolls[0]);
                }

                ScrollData scrollData = GameData.Content.GetData<ScrollData>(data.Scrolls[0]);
                if (scrollData != null)
                {
                    if (ScrollLootHeaderText != null)
                    {
                        ScrollLootHeaderText.text = scrollData.Name;
                    }

                    if (ScrollLootBodyText != null)
                    {
                        ScrollLootBodyText.SetArg(0, scrollData.Name);
                        // Grade range as text; for example, MinGrade 2 and MaxGrade 4 give "2-4".
                        ScrollLootBodyText.SetArg(1,string.Format("{0}-{1}", scrollData.MinGrade, scrollData.MaxGrade));
                    }
                }
            }
        }
    }

    public void OnClickOk()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ClosePopup);
    }

    void Clear()
    {
        if (UnitLootContainer != null)
        {
            UnitLootContainer.gameObject.SetActive(false);
        }

        if (ScrollLootContainer != null)
        {
            ScrollLootContainer.SetActive(false);
        }

        if (ScrollLootHeaderText != null)
        {
            ScrollLootHeaderText.text = string.Empty;
        }

        if (ScrollLootBodyText != null)
        {
            // Placeholders shown until a scroll with data fills the arguments.
            ScrollLootBodyText.SetArg(0, "???");
            ScrollLootBodyText.SetArg(1, "0");
        }

        foreach (GameObject instance in _instances)
        {
            Destroy(instance);
        }

        _instances.Clear();
    }
}
