/*
 * Runs the post-battle results screen as a small state machine. Start shows the win or defeat
 * banner and the level name, then enters WaitForData; once SetResultData has been called, Update
 * moves to Reward, which lists currency gains and spawns one experience counter per player unit.
 * Counting starts after StartExpTally or a three-second timeout. A click either skips the counting
 * or, when it is done, moves on: a win queues the reward popup, whose close comes back as
 * AcceptLoot and leads to Replay, while a defeat goes to Replay directly. Tutorials return home
 * instead of going to Replay.
 */
using System.Collections.Generic;
using Prilalio.Events;
using Simulation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class VictoryScreen : MonoBehaviour, IPointerClickHandler
{
    public GameObject            VictoryTextGroup;
    public GameObject            DefeatTextGroup;
    public Text                  LevelNameText;
    public Text                  SoftCurrencyAmountText;
    public Text                  EnergyAmountText;
    public Text                  HardCurrencyAmountText;
    public EntityExperienceEntry ExperienceEntryPrefab;

    /// <summary>
    /// One parent panel per ExperienceEntryRow value, indexed by casting the row to int, so Count
    /// sets the size.
    /// </summary>
    public GameObject[] EntityExperienceListPanel = new GameObject[(int)ExperienceEntryRow.Count];

    public GameObject RewardGroup;
    public GameObject ReplayGroup;
    public Color      CanAfforTextColor;
    public Color      CanNotAfforTextColor;
    public Button     ReplayButton;
    public Text       ReplayCost;
    public Button     NextStageButton;
    public Text       NextStageCost;

    VO_BattleRewards _resultData;
    /// <summary>
    /// Set by SetResultData; Update waits on it to leave WaitForData.
    /// </summary>
    bool             _hasResultData;
    /// <summary>
    /// Set by StartExpTally; it lets counting start before the timeout and lets a click skip the
    /// counting.
    /// </summary>
    bool             _hasReceivedAnimationDoneTrigger;
    List<EntityExperienceEntry> _entityExperienceEntries = new List<EntityExperienceEntry>();

    /// <summary>
    /// Seconds spent in Reward after which counting starts even without StartExpTally.
    /// </summary>
    const float WaitForAnimationTimeout    = 3f;
    const int   DefaultNumberOfExperienceEntries = 6;

    const string RewardPopupName           = "RewardPopup";

    public enum ExperienceEntryRow
    {
        Top,
        Bottom,
        Count
    }

    /// <summary>
    /// Row for each player unit by list position; units beyond its length get no entry.
    /// </summary>
    public ExperienceEntryRow[] ExperienceRow = new ExperienceEntryRow[DefaultNumberOfExperienceEntries];

    enum State
    {
        None,
        WaitForData,
        Reward,
        Loot,
        Replay,       // Defeat too
        WaitForBattleInit,
        Count
    }

    State _state;
    float _stateTime;

    public void SetResultData(VO_BattleRewards data)
    {
        _resultData = data;

        _hasResultData = true;
    }

    #region MonoBehaviour implementation.
    void Start()
    {
        // Each listener added here is removed in OnDestroy; the two lists must stay matched so no
        // handler outlives this object.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.AcceptLoot, OnAcceptLoot);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ClosePopup, OnClosePopup);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleInit_Complete, OnBattleInit_Complete);

        RewardGroup.SetActive(false);
        ReplayGroup.SetActive(false);
        PopulateTopBar();

        SetState(State.WaitForData);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.AcceptLoot, OnAcceptLoot);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ClosePopup, OnClosePopup);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleInit_Complete, OnBattleInit_Complete);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only the Reward state reacts to clicks; Loot and Replay are driven by the popup and the
        // buttons.
        switch (_state)
        {
            case State.Reward:
                // Also true when no counters were spawned, since the loop then finds none
                // unfinished.
                if (CounterIsDone())
                {
                    if (_resultData.Won)
                    {
                        SetState(State.Loot);
                    }
                    else
                    {
                        if (LevelVisualization.IsTutorial())
                        {
                            OnClickHome();
                        }
                        else
                        {
                           SetState(State.Replay);
                        }
                    }
                }
                else if(_hasReceivedAnimationDoneTrigger)
                {
                    // A click during counting after the animation trigger finishes all counters at
                    // once; before the trigger the click is ignored.
                    SkipCounter();
                }

                break;
        }
    }

    void SetState(State state)
    {
        _state     = state;
        // Resets the timer that the Reward timeout in Update measures.
        _stateTime = 0f;

        Populate(_state);
    }

    public void OnClickReplay()
    {
        if (_state == State.Replay)
        {
            ReplayBattle();
        }
    }

    public void ReplayBattle()
    {
        // WaitForBattleInit has no Populate case, so the Replay panel stays as it is while the
        // request runs.
        SetState(State.WaitForBattleInit);

        Dictionary<string, object> args = new Dictionary<string, object>();
        // Rebuilds the battle from the player's current level, world, campaign and units;
        // OnBattleInit_Complete handles the answer.
        args.Add("levelKey", GameData.Player.CurrentLevel);
        args.Add("worldKey", GameData.Player.CurrentWorld);
        args.Add("campaignKey", GameData.Player.CurrentCampaign);
        args.Add("entities", GameData.Player.CurrentLevelUnits);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.BattleInit, args);
        ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.ShowNetworkActivityOverlay);
    }

    public void OnBattleInit_Complete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.HideNetworkActivityOverlay);

        // Expects a bool under "success"; a missing key or another type throws here.
        bool success = (bool)args["success"];

        if (success)
        {
            // Clears the client game state before loading the Ingame scene in single mode, which
            // replaces the current scene.
            ClientState.Instance.Game.Clear();

            SceneManager.LoadScene("Ingame", LoadSceneMode.Single);
        }
        else
        {
            // On failure the screen returns to Replay so the player can retry, and an error
            // message is shown.
            SetState(State.Replay);

            SummonScreen.ShowNetworkErrorMessage();
        }
    }

    public void OnClickPrepare()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ResetLevel);
    }

    /// <summary>
    /// Finds the current level's Index in the current world, then the level whose Index is one
    /// higher; for example, current Index 3 yields the level with Index 4. Returns false and leaves
    /// nextLevelKey untouched if the world is unknown, the current level is not in it, or no higher
    /// index exists.
    /// </summary>
    public bool GetNextLevel(ref string nextLevelKey)
    {
        string curentLevelKey = GameData.Player.CurrentLevel;
        string worldKey       = GameData.Player.CurrentWorld;

        WorldData data = GameData.Content.GetData<WorldData>(worldKey);
        if (data != null)
        {
            int curentIndex = -1;
            foreach (WorldDataLevelData levelData in data.Levels)
            {
                if (levelData.LevelKey.Equals(curentLevelKey))
                {
                    curentIndex = levelData.Index;
                    break;
                }
            }

            if (curentIndex >= 0)
            {
                foreach (WorldDataLevelData levelData in data.Levels)
                {
                    if (levelData.Index == curentIndex + 1)
                    {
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
            // The current level only advances when the next level is unlocked; ResetLevel is
            // queued below either way.
            if (GameData.Player.HasUnlockedLevel(nextLevelKey))
            {
                GameData.Player.CurrentLevel = nextLevelKey;
            }
            else
            {
                Debug.LogError("Trying to progress to a level that hasn't been unlocked");
            }
        }

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ResetLevel);
    }

    public void OnClickHome()
    {
        ScreenManager.RequestScreen("Home", ScreenManager.Traversal.Root);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ResetLevel);
    }

    public void OnClickMap()
    {
        ScreenManager.RequestScreen("CampaignLevelSelect", ScreenManager.Traversal.PopAllToScreen);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ResetLevel);
    }
    #endregion



    void Clear()
    {
        foreach (EntityExperienceEntry entry in _entityExperienceEntries)
        {
            Destroy(entry.gameObject);
        }

        _entityExperienceEntries.Clear();
    }

    void Populate(State state)
    {
        // Loot calls no Clear, so the Reward panel and its counters stay in place while the popup
        // is up.
        switch (_state)
        {
            case State.WaitForData:
                Clear();

                RewardGroup.SetActive(false);
                ReplayGroup.SetActive(false);

                break;

            case State.Reward:
                Clear();

                PopulateRewards();

                RewardGroup.SetActive(true);
                ReplayGroup.SetActive(false);

                break;

            case State.Loot:
                PopulateLoot();
                break;

            case State.Replay:
                Clear();

                PopulateReplayAndNextLevel();

                RewardGroup.SetActive(false);
                ReplayGroup.SetActive(true);

                break;

            default:
                break;
        }
    }

    void PopulateTopBar()
    {
        if (VictoryTextGroup != null && DefeatTextGroup != null)
        {
            VictoryTextGroup.SetActive(_resultData.Won);
            DefeatTextGroup.SetActive(!_resultData.Won);
        }

        if (LevelNameText != null)
        {
            LevelData levelData = GameData.Content.GetData<LevelData>(GameData.Player.CurrentLevel);
            WorldData worldData = GameData.Content.GetData<WorldData>(GameData.Player.CurrentWorld);
            if (levelData != null && worldData != null)
            {
                LevelNameText.text = string.Format("{0} - {1}", worldData.Name, levelData.Name);
            }
        }
    }

    void PopulateRewards()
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

        if (EntityExperienceListPanel != null && ExperienceRow != null)
        {
            int experience = _resultData.XP;

            List<EntityState> entities = EntityHelpers.GetAllEntitiesOfTeam(ClientState.Instance.Game, Team.Player);
            // Experience is split evenly and rounded up, so each unit may get slightly more than
            // its share: 100 XP over 3 units gives 34 each.
            int gainedExperienceP      = Mathf.CeilToInt((float) experience / (float) entities.Count);

            int count = 0;
            foreach (EntityState entity in entities)
            {
                if (count >= ExperienceRow.Length)
                {
                    break;
                }

                ExperienceEntryRow experienceRow  = ExperienceRow[count++];
                GameObject         experienceRowGameObject = EntityExperienceListPanel[(int) experienceRow];

                if (experienceRowGameObject != null)
                {
                    EntityExperienceEntry newEntry = Instantiate(ExperienceEntryPrefab, experienceRowGameObject.transform);
                    if (newEntry != null)
                    {
                        newEntry.Initialize(entity.Id, entity.Level, entity.StarLevel, entity.Xp, gainedExperienceP);
                        _entityExperienceEntries.Add(newEntry);
                    }
                }
            }
        }
    }

    public void PopulateReplayAndNextLevel()
    {
        if (ReplayButton != null && ReplayCost != null)
        {
            // Check if player can afford to replay level.
            int cost = 0;
            bool canAffordBattle = CostHelpers.CanAffordLevelStart(GameData.Player.CurrentLevel, out cost);

            // The cost is shown whether or not the player can afford it; only the button state and
            // colour change.
            ReplayCost.text = cost.ToString();

            ReplayButton.interactable = canAffordBattle;

            if (canAffordBattle)
            {
                ReplayCost.color = CanAfforTextColor;
            }
            else
            {
                ReplayCost.color = CanNotAfforTextColor;
                ReplayCost.color = CanNotAfforTextColor;
            }
        }

        if (NextStageButton != null && NextStageCost != null)
        {
            string nextLevelKey = string.Empty;

            // With no next level, the button is disabled and shows cost 0 in the affordable
            // colour, and the method returns.
            if (!GetNextLevel(ref nextLevelKey))
            {
                NextStageButton.interactable = false;
                NextStageCost.color          = CanAfforTextColor;
                NextStageCost.text           = "0";

                return;
            }

            int cost             = 0;
            bool canAffordBattle = CostHelpers.CanAffordLevelStart(nextLevelKey, out cost);
            bool isLevelUnlocked = GameData.Player.HasUnlockedLevel(nextLevelKey);

            NextStageCost.text = cost.ToString();

            // Needs both affordability and unlock, but the colour below reflects affordability
            // only.
            NextStageButton.interactable = canAffordBattle && isLevelUnlocked;

            if (canAffordBattle)
            {
                NextStageCost.color = CanAfforTextColor;
            }
            else
            {
                NextStageCost.color = CanNotAfforTextColor;
            }
        }
    }

    void PopulateLoot()
    {
        Dictionary<string, object> args = new Dictionary<string, object>();
        // The popup is chosen by name, and the rewards go under the key that RewardPopUp.Populate
        // reads.
        args.Add("Popup", RewardPopupName);

        args.Add(RewardPopUp.RewardsArgumentString, _resultData);

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowPopup, args);
    }

    public void OnAcceptLoot(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        if (LevelVisualization.IsTutorial())
        {
            OnClickHome();
        }
        else
        {
            SetState(State.Replay);
        }
    }

    /// <summary>
    /// Any ClosePopup, including the one from the reward popup's OK button, is forwarded as
    /// AcceptLoot.
    /// </summary>
    void OnClosePopup(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.AcceptLoot);
    }

    bool CounterIsDone()
    {
        foreach (EntityExperienceEntry entry in _entityExperienceEntries)
        {
            if (!entry.IsDone())
            {
                return false;
            }
        }

        return true;
    }

    void TriggerCounter()
    {
        foreach (EntityExperienceEntry entry in _entityExperienceEntries)
        {
            entry.TriggerCounting();
        }
    }

    void SkipCounter()
    {
        foreach (EntityExperienceEntry entry in _entityExperienceEntries)
        {
            entry.SkipCounting();
        }
    }

    public void Update()
    {
        _stateTime += Time.deltaTime;

        if (_state == State.WaitForData)
        {
            if (_hasResultData)
            {
                SetState(State.Reward);
            }
        }

        if (_state == State.Reward)
        {
            // Checked every frame while in Reward, so once either condition holds, TriggerCounter
            // is called on each later frame until the state changes.
            if (_hasReceivedAnimationDoneTrigger || _stateTime > WaitForAnimationTimeout)
            {
                TriggerCounter();
            }
        }
    }

    /// <summary>
    /// Sets the animation-done flag that Update and OnPointerClick check.
    /// </summary>
    public void StartExpTally()
    {
        _hasReceivedAnimationDoneTrigger = true;
    }
}
