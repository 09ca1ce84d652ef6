/*
 * Drives the post-battle results screen through a small state machine. It waits for reward data,
 * shows currency and per-unit XP counters, shows a loot popup after a victory, and finally shows
 * the replay and navigation buttons. SetResultData only stores the data; Update notices it and
 * moves from waiting to the reward state. A click on the screen either skips the running XP
 * counters or advances once all of them are done. An AcceptLoot event closes the popup and moves
 * to the replay state, and every navigation handler ends by queuing a level reset.
 */
using Simulation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Prilalio.Events;
using System.Collections.Generic;

public class LevelCompleteScreen : MonoBehaviour, IPointerClickHandler
{
    public Text VictoryDefeatText;
    public Text LevelNameText;

    public Text SoftCurrencyAmountText;
    public Text EnergyAmountText;
    public Text HardCurrencyAmountText;

    public GameObject EntityExperienceListPanel;
    public GameObject EntityExperienceEntryPrefab;

    public GameObject RewardGroup;
    public GameObject ReplayGroup;
    public Button NextStageButton;

    public GameObject LootPanel;
    public GameObject LootPopupPrefab;
    /// <summary>
    /// Loot popup currently shown, kept so that OnAcceptLoot can destroy it.
    /// </summary>
    private GameObject _lootPopupInstance;

    private VO_BattleRewards _resultData;
    /// <summary>
    /// Set by SetResultData and polled by Update to leave the waiting state.
    /// </summary>
    private bool _hasResultData = false;

    private enum State
    {
        None = 0,
        WaitForData,
        Reward,
        Loot,
        Replay,
        Count
    }

    private State _state;

    /// <summary>
    /// XP counter entries created in the reward state. Clear destroys them when entering the
    /// waiting, reward or replay state.
    /// </summary>
    private List<EntityExperienceEntry> _entityExperienceEntries = new List<EntityExperienceEntry>();

    public void SetResultData(VO_BattleRewards data)
    {
        _resultData = data;
        _hasResultData = true;
    }

    void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.AcceptLoot, OnAcceptLoot);

        // Both groups start hidden until the reward or replay state turns one of them on.
        RewardGroup.SetActive(false);
        ReplayGroup.SetActive(false);

        // The title bar is filled once here and is not refreshed by later state changes.
        PopulateTopBar();

        SetState(State.WaitForData);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.AcceptLoot, OnAcceptLoot);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only the reward state reacts to clicks; the loot and replay states rely on their own
        // buttons and events.
        switch (_state)
        {
            case State.Reward:
                {
                    // A first click while the counters run skips them. SkipCounting does not mark
                    // the entries done; their next Update does. A later click then moves on: to
                    // loot after a win, or to replay after a defeat.
                    if (CounterIsDone())
                    {
                        if (_resultData.Won)
                        {
                            SetState(State.Loot);
                        }
                        else
                        {
                            SetState(State.Replay);
                        }
                    }
                    else
                    {
                        SkipCounter();
                    }
                }
                break;
        }
    }

    private void SetState(State state)
    {
        // The state is assigned before Populate, which switches on the field.
        _state = state;

        Populate(_state);
    }

    public void OnClickReplay()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ResetLevel);
    }

    /// <summary>
    /// Finds the current level's Index within the current world, then searches for the level whose
    /// Index is one higher. Example: a current index of 2 returns the key of the level with index
    /// 3. Returns false and leaves the ref untouched when the world is missing, the current level
    /// is not listed, or no next index exists.
    /// </summary>
    public bool GetNextLevel(ref string nextLevelKey)
    {
        var currentLevelKey = GameData.Player.CurrentLevel;
        var worldKey = GameData.Player.CurrentWorld;
        WorldData world = GameData.Content.GetData<WorldData>(worldKey);
        if (world != null)
        {
            int currentIndex = -1;
            foreach (WorldDataLevelData levelData in world.Levels)
            {
                if (levelData.LevelKey.Equals(currentLevelKey))
                {
                    currentIndex = levelData.Index;
                    break;
                }
            }

            if (currentIndex >= 0)
            {
                foreach (WorldDataLevelData levelData in world.Levels)
                {
                    if (levelData.Index == (currentIndex + 1))
                    {
                        // Next index found
                        nextLevelKey = levelData.LevelKey;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void OnClickNextStage()
    {
        string nextLevelKey = string.Empty;
        if (GetNextLevel(ref nextLevelKey))
        {
            // Only an unlocked level replaces the current one; otherwise the reset below replays
            // the same level.
            if (GameData.Player.HasUnlockedLevel(nextLevelKey))
            {
                // Replace battle level key before resetting
                GameData.Player.CurrentLevel = nextLevelKey;
            }
            else
            {
                Debug.LogError("Trying to progress to a level that hasn't been unlocked");
            }
        }

        // Queued in every case, so when there is no next level the current level is reset.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ResetLevel);
    }

    public void OnClickHome()
    {
        // Home clears the screen stack back to its root, while the map button pops back to the
        // level select screen. Both then queue the reset.
        ScreenManager.RequestScreen("Home", ScreenManager.Traversal.Root);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ResetLevel);
    }

    public void OnClickMap()
    {
        ScreenManager.RequestScreen("CampaignLevelSelect", ScreenManager.Traversal.PopAllToScreen);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ResetLevel);
    }

    /// <summary>
    /// Destroys the spawned XP entries and forgets them, so CounterIsDone only sees the current
    /// set.
    /// </summary>
    private void Clear()
    {
        foreach (var entity in _entityExperienceEntries)
        {
            GameObject.Destroy(entity.gameObject);
        }
        _entityExperienceEntries.Clear();
    }

    private void Populate(State state)
    {
        switch (_state)
        {
            case State.WaitForData:
                {
                    Clear();

                    RewardGroup.SetActive(false);
                    ReplayGroup.SetActive(false);
                }
                break;

            case State.Reward:
                {
                    Clear();

                    PopulateRewards();

                    RewardGroup.SetActive(true);
                    ReplayGroup.SetActive(false);
                }
                break;

            // Loot keeps the XP entries and the group visibility as they are and only adds the
            // popup.
            case State.Loot:
                {
                    PopulateLoot();
                }
                break;

            case State.Replay:
                {
                    Clear();

                    PopulateReplay();

                    RewardGroup.SetActive(false);
                    ReplayGroup.SetActive(true);
                }
                break;
        }
    }

    private void PopulateTopBar()
    {
        if (VictoryDefeatText != null)
        {
            if (_resultData.Won)
            {
                VictoryDefeatText.text = "VICTORY";
            }
            else
            {
                VictoryDefeatText.text = "DEFEAT";
            }
        }

        if (LevelNameText != null)
        {
            var levelData = GameData.Content.GetData<LevelData>(GameData.Player.CurrentLevel);
            var worldData = GameData.Content.GetData<WorldData>(GameData.Player.CurrentWorld);
            if (levelData != null && worldData != null)
            {
                LevelNameText.text = string.Format("{0} - {1}", worldData.Name, levelData.Name);
            }
        }
    }

    private void PopulateRewards()
    {
        if (SoftCurrencyAmountText != null)
        {
            SoftCurrencyAmountText.text = _resultData.SoftCurrency.ToString();
        }

        if (EnergyAmountText != null)
        {
            EnergyAmountText.text = _resultData.Energy.ToString();
        }

        if (HardCurrencyAmountText != null)
        {
            HardCurrencyAmountText.text = _resultData.HardCurrency.ToString();
        }

        if (EntityExperienceListPanel != null && EntityExperienceEntryPrefab != null)
        {
            int totalXP = _resultData.XP;
            var entities = EntityHelpers.GetAllEntitiesOfTeam(ClientState.Instance.Game, Team.Player);
            // XP is split evenly and rounded up, so the sum can exceed the total: 100 XP over 3
            // units gives 34 each.
            int xpPerUnit = Mathf.CeilToInt( (float)totalXP / (float)entities.Count );

            foreach(var entity in entities)
            {
                var inst = GameObject.Instantiate(EntityExperienceEntryPrefab, EntityExperienceListPanel.transform);
                if (inst != null)
                {
                    var entityExperienceEntry = inst.GetComponent<EntityExperienceEntry>();
                    if (entityExperienceEntry != null)
                    {
                        // Each entry starts from the entity's current level, star level and XP.
                        entityExperienceEntry.Initialize(entity.Id, entity.Level, entity.StarLevel, entity.Xp, xpPerUnit);
                        _entityExperienceEntries.Add(entityExperienceEntry);
                    }
                }
            }
        }
    }

    private void PopulateReplay()
    {
        if (NextStageButton != null)
        {
            string nextLevelKey = string.Empty;
            // Next stage is only clickable when a following level exists and the player has
            // unlocked it.
            if (!GetNextLevel(ref nextLevelKey))
            {
                NextStageButton.interactable = false;
            }
            else
            {
                NextStageButton.interactable = GameData.Player.HasUnlockedLevel(nextLevelKey);
            }
        }
    }

    private void PopulateLoot()
    {
        if(LootPanel != null && LootPopupPrefab != null)
        {
            _lootPopupInstance = GameObject.Instantiate(LootPopupPrefab, LootPanel.transform);
            if(_lootPopupInstance != null)
            {
                RewardPopUp rewardPopUp = _lootPopupInstance.GetComponent<RewardPopUp>();
                if(rewardPopUp != null)
                {
                    rewardPopUp.SetRewardData(_resultData);
                }
            }
        }
        else
        {
            // Without a loot panel or popup prefab, the loot step goes straight to replay.
            SetState(State.Replay);
        }
    }

    public void OnAcceptLoot(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        if(_lootPopupInstance != null)
        {
            GameObject.Destroy(_lootPopupInstance);
            _lootPopupInstance = null;
        }

        // Any AcceptLoot event moves the screen to replay, whether or not a popup was open.
        SetState(State.Replay);
    }

    private bool CounterIsDone()
    {
        // Returns true when there are no entries, so a screen with no player units advances on the
        // first click.
        foreach(var entityExperienceEntry in _entityExperienceEntries)
        {
            if(!entityExperienceEntry.IsDone())
            {
                return false;
            }
        }

        return true;
    }

    private void SkipCounter()
    {
        foreach (var entityExperienceEntry in _entityExperienceEntries)
        {
            entityExperienceEntry.SkipCounting();
        }
    }

    public void Update()
    {
        // Polled every frame until the data arrives; only the waiting state reacts.
        if (_state == State.WaitForData && _hasResultData)
        {
            SetState(State.Reward);
        }
    }
}
