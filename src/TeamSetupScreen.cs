/*
 * Drives the pre-battle team picker for the player's current level and world. OnShow loads the
 * hangar backdrop, spawns the tank visualization and calls Initialize, which builds one
 * selected-slot entry per player slot of the level (at most eight) and then calls Populate to fill
 * the collection list from the player's entities and restore the last setup. Clicks from slot and
 * collection entries arrive as queued events and edit _leftTeamSelectedUnitId, and each change is
 * sent back to the slots as a TeamSetupScreenSetSelectedUnit event keyed by slot index. Starting
 * queues BattleInit with that array, and a successful BattleInit_Complete saves the team and loads
 * the Ingame scene.
 */
using Prilalio.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TeamSetupScreen : NavigationScreen
{
    public Button StartBattleButton;
    public Text WorldAndLevelNameText;
    public Text EnergyCostText;
    public GameObject SelectedUnitEntryPrefab;
    public GameObject CollectionUnitEntryPrefab;
    public GameObject LeftTeamUpperRowPanel;
    public GameObject LeftTeamLowerRowPanel;
    public GameObject RightTeamUpperRowPanel;
    public GameObject RightTeamLowerRowPanel;
    public GameObject[] SelectionSlots;
    public GameObject PlayerUnitPanel;
    public GameObject RepUnitPanel;

    public CanvasGroup FadeInImageCanvasGroup;
    public float FadeInTime;

    public GameObject TankVisualizationPrefab;

    public GameObject NameTagGroup;

    [Header("Sounds")]
    public string PlaceUnitSound;
    public string RemoveUnitSound;

    /// <summary>
    /// Spawned in OnShow and destroyed in OnHide, so it is null while the screen is hidden.
    /// </summary>
    private GameObject _tankVisualizationInstance;

    /// <summary>
    /// Dictionary that contains all available units. The keys are the unit IDs and the values
    /// are instances of the collection unit entry prefab.
    /// </summary>
    private Dictionary<string, GameObject> _units = new Dictionary<string, GameObject>();
    private string _levelId = string.Empty;
    /// <summary>
    /// Selected-slot entries built by Initialize, kept so Deinitialize can destroy them before the
    /// slots are rebuilt.
    /// </summary>
    private List<GameObject> _slotInstances = new List<GameObject>();
    
    enum Row
    {
        Upper,
        Lower,
        Count
    }

    /// <summary>
    /// Row for each slot index. Initialize only counts the Upper items among the first
    /// _leftTeamSize entries, then puts that many leading slots in the upper panel. For five slots,
    /// indices 0-4 are Upper, Upper, Lower, Lower, Upper, which is three Upper, so slots 0-2 go to
    /// the upper panel and slots 3-4 to the lower one.
    /// </summary>
    private Row[] RowOrder = new Row[MaxNumberOfSlots]
    {
        Row.Upper,
        Row.Upper,
        Row.Lower,
        Row.Lower,
        Row.Upper,
        Row.Lower,
        Row.Upper,
        Row.Lower
    };
    
    /// <summary>
    /// The IDs of the units the player selected for the battle. This has one
    /// item per team slot, where 'string.Empty' means that there is no selected
    /// unit for that slot.
    /// </summary>
    private string[] _leftTeamSelectedUnitId;
    private bool _initialized = false;
    private int _leftTeamSize = 0;
    /// <summary>
    /// Handle returned by LoadBackdrop and passed back to UnloadBackdrop in OnHide; it is -1 before
    /// any load.
    /// </summary>
    private int _loadedBackdropUid = -1;
    const int MaxNumberOfSlots = 8;

    public override string GetTitle()
    {
        // Returns an empty string unless both the level and the world records for the player's
        // current ids resolve; otherwise it returns "World - Level".
        string levelNameAndWorldName = string.Empty;

        string levelId = GameData.Player.CurrentLevel;
        string worldId = GameData.Player.CurrentWorld;

        LevelData levelData = GameData.Content.GetData<LevelData>(levelId);
        WorldData worldData = GameData.Content.GetData<WorldData>(worldId);

        if (levelData != null && worldData != null)
        {
            levelNameAndWorldName = string.Format("{0} - {1}", worldData.Name, levelData.Name);
        }

        return levelNameAndWorldName;
    }

    public override void OnShow()
    {
        // The fade image starts fully opaque and active so the backdrop loads behind it; FadeIn
        // clears it later.
        if (FadeInImageCanvasGroup != null)
        {
            FadeInImageCanvasGroup.gameObject.SetActive(true);
            FadeInImageCanvasGroup.alpha = 1f;
        }

        // The coroutine is started from the load callback whatever the success flag is, so the
        // fade runs even when the load fails.
        _loadedBackdropUid = BackdropManager.Instance.LoadBackdrop("Hangar", (bool success) => {
            StartCoroutine("FadeIn");
        });

        if (TankVisualizationPrefab != null)
        {
            _tankVisualizationInstance = UnityEngine.Object.Instantiate(TankVisualizationPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);

            if (_tankVisualizationInstance != null)
            {
                TeamSetupScreenTankVisualization teamSetupScreenTankVisualization = _tankVisualizationInstance.GetComponent<TeamSetupScreenTankVisualization>();

                if (teamSetupScreenTankVisualization != null)
                {
                    teamSetupScreenTankVisualization.SetNameTagGroup(NameTagGroup);

                    LevelData levelData = GameData.Content.GetData<LevelData>(GameData.Player.CurrentLevel);
                     
                    if (levelData != null)
                    {
                        // Tells the visualization how many slots the level has; with no level
                        // record it gets zero.
                        teamSetupScreenTankVisualization.SetNumberOfSlots(levelData.PlayerSlots.Count);
                    }
                    else
                    {
                        teamSetupScreenTankVisualization.SetNumberOfSlots(0);
                    }
                }
            }
        }

        // Runs on every show, so the slots and the collection are rebuilt from the current player
        // data each time.
        Initialize();
    }

    /// <summary>
    /// Lowers alpha linearly from 1 to 0 over FadeInTime seconds, stepping once per frame. With
    /// FadeInTime 0.5, alpha is 0.5 after 0.25 s. A FadeInTime of zero or less skips the loop and
    /// hides the image at once.
    /// </summary>
    IEnumerator FadeIn()
    {
        float time = 0;

        while (time < FadeInTime)
        {
            time += Time.deltaTime;

            if (FadeInImageCanvasGroup != null)
            {
                FadeInImageCanvasGroup.alpha = Mathf.Clamp01(1 - (time / FadeInTime));
            }
            yield return new WaitForEndOfFrame();
        }

        // Forces the final alpha to 0 and deactivates the image so it no longer covers the screen.
        if (FadeInImageCanvasGroup != null)
        {
            FadeInImageCanvasGroup.alpha = 0;
            FadeInImageCanvasGroup.gameObject.SetActive(false);
        }
    }

    public override void OnHide()
    {
        // Releases the backdrop through the handle saved in OnShow.
        BackdropManager.Instance.UnloadBackdrop(_loadedBackdropUid, null);

        if (_tankVisualizationInstance != null)
        {
            Destroy(_tankVisualizationInstance);
            _tankVisualizationInstance = null;
        }
    }
    /// <summary>
    /// Resets the level texts and removes the team slots from the screen
    /// </summary>
    public void Deinitialize()
    {
        if (WorldAndLevelNameText != null)
        {
            WorldAndLevelNameText.text = string.Format("??? - ???");
        }

        if (EnergyCostText != null)
        {
            EnergyCostText.text = "??";
        }

        // Only the slot entries are destroyed here; the collection entries in _units are destroyed
        // by Clear at the start of Populate.
        foreach (GameObject gameObject in _slotInstances)
        {
            Destroy(gameObject);
        }
        _slotInstances.Clear();

        // While _initialized is false, Populate returns right after clearing the collection.
        _initialized = false;
    }

    /// <summary>
    /// Re-synchs the screen with the current level and creates the player's team slots.
    /// </summary>
    public void Initialize()
    {
        // undo anything we have done already.
        Deinitialize();

        // what level are we trying to play?
        _levelId = GameData.Player.CurrentLevel;
        string worldId = GameData.Player.CurrentWorld;

        // grab info about the level itself
        LevelData levelData = GameData.Content.GetData<LevelData>(_levelId);
        WorldData worldData = GameData.Content.GetData<WorldData>(worldId);
        // If either record is missing, the texts keep their placeholders, no slots are built and
        // Populate is not called, so collection entries from an earlier Populate stay in place.
        if (levelData != null && worldData != null)
        {
            if (WorldAndLevelNameText != null)
            {
                WorldAndLevelNameText.text = string.Format("{0} - {1}", worldData.Name, levelData.Name);
            }

            if (EnergyCostText != null)
            {
                if (levelData.ResourceCosts.Count > 0)
                {
                    // Only the first resource cost is shown; a level with no costs shows 0.
                    EnergyCostText.text = levelData.ResourceCosts[0].Amount.ToString();
                }
                else
                {
                    EnergyCostText.text = "0";
                }
            }

            // what is our selected team?
            _leftTeamSize = Mathf.Min(levelData.PlayerSlots.Count, MaxNumberOfSlots);
            
            // One entry per slot, capped at MaxNumberOfSlots by the line above. The branch loops
            // below set each entry to string.Empty.
            _leftTeamSelectedUnitId = new string[_leftTeamSize];
            

            int rowCountUpper = 0;
            for (int i = 0; i < _leftTeamSize; i++)
            {
                if(RowOrder[i] == Row.Upper)
                {
                    rowCountUpper++;
                }
            }

            // The row-panel layout is used when an upper panel is assigned; otherwise each slot is
            // parented to the SelectionSlots object with the same index.
            if (LeftTeamUpperRowPanel != null)
            {
                for (int i = 0; i < _leftTeamSize; i++)
                {
                    GameObject panelToUse = null;
                    if (i < rowCountUpper)
                    {
                        panelToUse = LeftTeamUpperRowPanel;
                    }
                    else
                    {
                        panelToUse = LeftTeamLowerRowPanel;
                    }

                    GameObject instance = UnityEngine.Object.Instantiate(SelectedUnitEntryPrefab, panelToUse.transform);
                    if (instance != null)
                    {
                        _slotInstances.Add(instance);

                        TeamSetupScreenSelectedUnitEntry selectedUnitEntry = instance.GetComponent<TeamSetupScreenSelectedUnitEntry>();
                        if (selectedUnitEntry != null)
                        {
                            // SlotIndex lets the entry pick out its own
                            // TeamSetupScreenSetSelectedUnit events and report its index when
                            // clicked.
                            selectedUnitEntry.SlotIndex = i;
                        }
                    }
                    _leftTeamSelectedUnitId[i] = string.Empty;
                }
            }
            else if (SelectionSlots != null)
            {
                for (int i = 0; i < _leftTeamSize; i++)
                {
                    // Slots past the end of SelectionSlots get no entry, but they still count
                    // toward the team and keep an empty id.
                    if (SelectionSlots.Length > i)
                    {
                        GameObject slot = SelectionSlots[i];

                        GameObject instance = UnityEngine.Object.Instantiate(SelectedUnitEntryPrefab, slot.transform);
                        if (instance != null)
                        {
                            _slotInstances.Add(instance);

                            TeamSetupScreenSelectedUnitEntry selectedUnitEntry = instance.GetComponent<TeamSetupScreenSelectedUnitEntry>();
                            if(selectedUnitEntry != null)
                            {
                                selectedUnitEntry.SlotIndex = i;
                            }
                        }
                    }
                    _leftTeamSelectedUnitId[i] = string.Empty;
                }
            }

            
            _initialized = true;

            // Called only after _initialized is set, because Populate returns early otherwise.
            Populate();
        }
    }

    /// <summary>
    /// Clean up all the objects created dynamically.
    /// </summary>
    void Clear()
    {
        // Destroys the collection entries built by Populate. Emptying the dictionary lets Populate
        // add the same ids again, since Dictionary.Add throws on a duplicate key.
        foreach (KeyValuePair<string, GameObject> kvp in _units)
        {
            Destroy(kvp.Value);
        }
        _units.Clear();
    }

    /// <summary>
    /// Fills the team slots and the unit collection for the current level.
    /// </summary>
    void Populate()
    {
        Clear();

        if (!_initialized)
        {
            return;
        }

        // grab the last team setup chosen for this level
        if (GameData.Player.LastLevelSetup != null)
        {
            // Restores the saved ids slot by slot. A saved id whose entity the player no longer
            // has leaves that slot empty, and a null or empty saved id leaves the slot as
            // Initialize set it.
            for (int i = 0; i < GameData.Player.LastLevelSetup.Length; i++)
            {
                string entityId = GameData.Player.LastLevelSetup[i];
                if (!string.IsNullOrEmpty(entityId))
                {
                    PlayerData_Entity playerEntity = GameData.Player.GetEntityData(entityId);
                    if (playerEntity != null)
                    {
                        _leftTeamSelectedUnitId[i] = entityId;
                    }
                    else
                    {
                        _leftTeamSelectedUnitId[i] = string.Empty;
                    }
                }
            }
        }
        
        // One event goes out per slot, empty ones included, so each selected entry shows either a
        // unit icon or its empty prefab.
        for (int i = 0; i < _leftTeamSize; i++)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("Slot", i);
            args.Add("Id", _leftTeamSelectedUnitId[i]);
            Prilalio.Events.QueuedEventManager.QueueEvent(Prilalio.Events.QueuedEventManager.QueuedEventType.TeamSetupScreenSetSelectedUnit, args);
        }
        
        List<PlayerData_Entity> entities = GameData.Player.GetAllEntityData();
        // The order of the collection list comes from PlayerData_Entity_Sorter.
        entities.Sort(new PlayerData_Entity_Sorter());

        foreach (PlayerData_Entity entity in entities)
        {
            string entityId = entity.Id;
            GameObject instance = UnityEngine.Object.Instantiate(CollectionUnitEntryPrefab, PlayerUnitPanel.transform);
            if (instance != null)
            {
                // Keyed by entity id so that RemoveUnit, PlaceUnit and RefreshUnitSelection can
                // find an entry. The SetSelected(false) below is corrected by RefreshUnitSelection
                // at the end of Populate.
                _units.Add(entityId, instance);

                TeamSetupScreenCollectionUnitEntry collectionUnitEntry = instance.GetComponent<TeamSetupScreenCollectionUnitEntry>();
                if (collectionUnitEntry != null)
                {
                    collectionUnitEntry.SetId(entityId);
                    collectionUnitEntry.SetSelected(false);
                }
            }
        }
        
        RefreshStartButton();
        // Marks the collection entries whose ids were restored into slots.
        RefreshUnitSelection();
    }

    void Start()
    {
        // Listeners are added in Start and removed in OnDestroy, so the screen handles these
        // events for its whole lifetime, whether it is shown or hidden.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.StartBattle, OnStartBattle);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleInit_Complete, OnBattleInit_Complete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TeamSetupScreenClickSelectedUnit, OnClickSelectedUnit);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TeamSetupScreenClickCollectionUnit, OnClickCollectionUnit);
    }

    void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.StartBattle, OnStartBattle);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleInit_Complete, OnBattleInit_Complete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TeamSetupScreenClickSelectedUnit, OnClickSelectedUnit);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TeamSetupScreenClickCollectionUnit, OnClickCollectionUnit);
    }

    public void OnClickSelectedUnit(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // The slot index comes from TeamSetupScreenSelectedUnitEntry.OnClick; an out-of-range
        // index only refreshes the start button.
        int slotClicked = (int)args["Slot"];
        if (slotClicked < _leftTeamSelectedUnitId.Length)
        {
            RemoveUnit(slotClicked);
        }
        RefreshStartButton();
    }

    /// <summary>
    /// Toggles a unit. If its id is already in a slot, that slot is cleared; otherwise the unit
    /// goes into the first empty slot. With slots [A, "", C], clicking C clears slot 2, and
    /// clicking B fills slot 1.
    /// </summary>
    public void OnClickCollectionUnit(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        string unitId = (string)args["Id"];

        // is it already selected? yes, remove it
        bool isSelected = false;

        for (int i = 0; i < _leftTeamSelectedUnitId.Length; i++)
        {
            if(_leftTeamSelectedUnitId[i].Equals(unitId))
            {
                RemoveUnit(i);
                isSelected = true;
                break;
            }
        }

        if(!isSelected)
        {
            // When every slot is filled, PlaceUnit finds no empty slot and changes nothing.
            PlaceUnit(unitId);
        }

        RefreshStartButton();
    }

    void RemoveUnit(int slot)
    {
        string unitId = _leftTeamSelectedUnitId[slot];
        // Clearing an already empty slot does nothing and plays no sound.
        if (!string.IsNullOrEmpty(unitId))
        {
            _leftTeamSelectedUnitId[slot] = string.Empty;

            GameObject libEntryObj = _units[unitId];
            TeamSetupScreenCollectionUnitEntry collectionEntry = libEntryObj.GetComponent<TeamSetupScreenCollectionUnitEntry>();
            collectionEntry.SetSelected(false);

            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("Slot", slot);
            // The Id sent is the slot's value after clearing, an empty string, which makes the
            // slot entry swap to its empty prefab.
            args.Add("Id", _leftTeamSelectedUnitId[slot]);
            Prilalio.Events.QueuedEventManager.QueueEvent(Prilalio.Events.QueuedEventManager.QueuedEventType.TeamSetupScreenSetSelectedUnit, args);

            if (!string.IsNullOrEmpty(RemoveUnitSound))
            {
                ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.PlaySFX, "requestId", RemoveUnitSound);
            }
        }
    }

    void PlaceUnit(string id)
    {
        // Fills only the lowest-index empty slot; the break stops the same unit from filling any
        // further slots.
        for (int i = 0; i < _leftTeamSelectedUnitId.Length; i++)
        {
            if (string.IsNullOrEmpty(_leftTeamSelectedUnitId[i]))
            {
                // The id must be a key in _units, which holds only ids taken from the player's
                // entity list.
                GameObject libEntryObj = _units[id];
                TeamSetupScreenCollectionUnitEntry collectionEntry = libEntryObj.GetComponent<TeamSetupScreenCollectionUnitEntry>();
                collectionEntry.SetSelected(true);

                _leftTeamSelectedUnitId[i] = id;

                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("Slot", i);
                args.Add("Id", _leftTeamSelectedUnitId[i]);
                Prilalio.Events.QueuedEventManager.QueueEvent(Prilalio.Events.QueuedEventManager.QueuedEventType.TeamSetupScreenSetSelectedUnit, args);

                if (!string.IsNullOrEmpty(PlaceUnitSound))
                {
                    ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.PlaySFX, "requestId", PlaceUnitSound);
                }

                break;
            }
        }
    }

    public void OnStartBattle(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Builds the BattleInit request from the current level, world and campaign plus the
        // per-slot id array with its empty slots, then shows the network overlay until
        // BattleInit_Complete arrives.
        Dictionary<string, object> init_args = new Dictionary<string, object>();
        init_args.Add("levelKey", _levelId);
        init_args.Add("worldKey", GameData.Player.CurrentWorld);
        init_args.Add("campaignKey", GameData.Player.CurrentCampaign);

        init_args.Add("entities", _leftTeamSelectedUnitId);

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.BattleInit, init_args);

        ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.ShowNetworkActivityOverlay);
    }

    public void OnBattleInit_Complete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // The overlay is hidden before the result is checked, so it goes away on both success and
        // failure.
        ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.HideNetworkActivityOverlay);

        bool success = (bool)args["success"];
        if (success)
        {
            // remember the team for next time this level is played
            List<string> chosenTeamIds = new List<string>();
            // Empty slots are kept, as the battle places position N in slot N.
            for (int i = 0; i < _leftTeamSize; i++)
            {
                chosenTeamIds.Add(_leftTeamSelectedUnitId[i]);
            }
            GameData.Player.CurrentLevelUnits = chosenTeamIds.ToArray();

            // battle created successfully, go to the battle scene
            SceneManager.LoadScene("Ingame");
        }
        else
        {
            // On failure the screen stays as it is and a network error message is shown.
            SummonScreen.ShowNetworkErrorMessage();
        }
    }

    void RefreshStartButton()
    {
        bool canStart = CanStart();

        if (StartBattleButton != null)
        {
            StartBattleButton.interactable = canStart;
        }
    }
    
    void RefreshUnitSelection()
    {
        // Recomputes each collection entry's selected marker by scanning the slot array for its
        // id.
        foreach(KeyValuePair<string, GameObject> kvp in _units)
        {
            TeamSetupScreenCollectionUnitEntry collectionEntry = kvp.Value.GetComponent<TeamSetupScreenCollectionUnitEntry>();
            if (collectionEntry != null)
            {
                bool isSelected = false;
                for (int i = 0; i < _leftTeamSelectedUnitId.Length; i++)
                {
                    if (_leftTeamSelectedUnitId[i].Equals(kvp.Key))
                    {
                        isSelected = true;
                        break;
                    }
                }
                collectionEntry.SetSelected(isSelected);
            }
        }
    }

    bool CanStart()
    {
        // Start is allowed when at least one slot holds an id that still resolves to a player
        // entity and CostHelpers reports that the level's start cost can be paid. For slots [A,
        // "", ""], with A owned and enough energy, the result is true; with every slot empty it is
        // false whatever the energy.
        int num_selected = 0;
        for (int i = 0; i < _leftTeamSelectedUnitId.Length; i++)
        {
            if (!string.IsNullOrEmpty(_leftTeamSelectedUnitId[i]))
            {
                PlayerData_Entity entity = GameData.Player.GetEntityData(_leftTeamSelectedUnitId[i]);
                if (entity != null)
                {
                    num_selected++;
                }
            }
        }

        bool canStart = (num_selected > 0);
        int cost = 0;
        canStart &= CostHelpers.CanAffordLevelStart(GameData.Player.CurrentLevel, out cost);

        return canStart;
    }
}
