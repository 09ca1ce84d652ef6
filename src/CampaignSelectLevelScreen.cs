/*
 * Drives the in-game campaign level-select screen. OnShow reads the player's current campaign and
 * rebuilds it: one ChapterEntry per world, then a selection of the last started world. Choosing a
 * chapter (from the arrow buttons or a queued SelectChapter event) clears the level details, moves
 * the chapter highlight, rebuilds the LevelSelectMap, snaps the map to the last started level and
 * queues a top-bar title update. Choosing a level (from a queued SelectLevel event or the map
 * rebuild) fills the reward and enemy previews and points StartButton at that level. Update slides
 * the chapter highlight toward _targetX each frame.
 */
using System.Collections;
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;
using UnityEngine.UI;

//=============================================================
// This class is responsible for the
// campaign select level screen (displayed in-game)
//=============================================================
public class CampaignSelectLevelScreen : NavigationScreen
{
    //=============================================================
    // Editor Variables
    //=============================================================
    [Header("Containers")]
    public GameObject ChapterContainer;
    /// <summary>
    /// Parent for the reward entries built in PopulateLevelData; both it and RewardPrefab must be
    /// set or no rewards are shown.
    /// </summary>
    public GameObject RewardContainer;
    /// <summary>
    /// Parent for enemy preview entries; both it and EnemyPrefab must be set or no enemies are
    /// shown.
    /// </summary>
    public GameObject EnemyContainer;

    [Header("Prefabs")]
    public ChapterEntry ChapterPrefab;
    public CampaignSelectRewardEntry RewardPrefab;
    public LevelSelectUnitEntry EnemyPrefab;

    [Header("Objects")]
    public GameObject ChapterSelection;
    public Text LevelName;
    public StartLevelButton StartButton;
    public LevelSelectMap Map;

    [Header("Variables")]
    public float ChapterSelectorInterpolationSpeed = 0.2f;
    
    //=============================================================
    // Private Variables
    //=============================================================
    private List<GameObject> _levelRewardInstances = new List<GameObject>();
    /// <summary>
    /// Enemy preview entries made for the current level; they are also reordered by sibling index
    /// after creation.
    /// </summary>
    private List<LevelSelectUnitEntry> _levelEnemyPreviewInstances = new List<LevelSelectUnitEntry>();

    private RectTransform _chapterSelectorRectTransform;
    /// <summary>
    /// Anchored x of the selected chapter entry, which Update eases the highlight toward.
    /// </summary>
    private float _targetX;
    
    /// <summary>
    /// Chapter entries keyed by world key. Every lookup here uses _currentWorldId as the key, so an
    /// empty id matches no entry.
    /// </summary>
    private Dictionary<string, ChapterEntry> _worldInstances = new Dictionary<string, ChapterEntry>();
    
    /// <summary>
    /// Set from player data in OnShow and used for every campaign and last-started lookup.
    /// </summary>
    private string _currentCampaignId;
    /// <summary>
    /// Empty until a chapter is selected; SelectChapter ignores a request for the id it already
    /// holds.
    /// </summary>
    private string _currentWorldId;
    /// <summary>
    /// Index of the selected chapter, which the left and right buttons step from.
    /// </summary>
    private int _currentWorldIndex;
    /// <summary>
    /// Level to preview; set from the player's last started level when a chapter is picked, then by
    /// SelectLevel.
    /// </summary>
    private string _currentLevelId;
    
    /// <summary>
    /// Campaign display name, returned as the screen title and used as the prefix of the top-bar
    /// title.
    /// </summary>
    private string _campaingName;

    //=============================================================
    // Setup Function
    //=============================================================
    private void Start()
    {
        // Chapter and level picks arrive as queued events from ChapterEntry.OnClick and
        // LevelInfoWindow.OnClick; OnDestroy removes the same handlers.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SelectChapter, OnSelectChapter);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SelectLevel, OnSelectLevel);

        if (ChapterSelection != null)
        {
            _chapterSelectorRectTransform = ChapterSelection.GetComponent<RectTransform>();
        }
    }

    private void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SelectChapter, OnSelectChapter);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SelectLevel, OnSelectLevel);
    }

    //=============================================================
    // Override Functions
    //=============================================================
    public override string GetTitle()
    {
        // Filled in OnShow, so it is null until the screen has been shown once.
        return _campaingName;
    }

    public override void OnShow()
    {
        // A fresh campaign is read on each show, so the screen always reflects the player's
        // current campaign.
        _currentCampaignId = GameData.Player.CurrentCampaign;

        CampaignData campaignData = GameData.Content.GetData<CampaignData>(_currentCampaignId);
        _campaingName = campaignData.Name;

        // Resetting the ids lets SelectChapter accept the last started world even when it matches
        // the previous selection.
        _currentWorldId = string.Empty;
        _currentLevelId = string.Empty;

        Populate();
    }

    //=============================================================
    // Public Functions
    //=============================================================
    public void Populate()
    {
        // Clear must run first. Otherwise PopulateChapters would Add duplicate world keys into
        // _worldInstances, which throws.
        Clear();
        PopulateChapters();
        // If the player has no started world here and the call returns null or empty,
        // SelectChapter does nothing and no chapter is selected.
        SelectChapter(GameData.Player.GetLastStartedWorldInCampaign(_currentCampaignId));

        // The coroutine is started by name, so renaming FinishFirstPopulate breaks this call
        // without a compile error.
        StartCoroutine("FinishFirstPopulate");
    }

    private IEnumerator FinishFirstPopulate()
    {
        // Waits one frame before reading the entry position, then snaps the highlight there
        // instead of sliding in from its old spot.
        yield return 0;
        SetChapterSelectorTargetPosition(true);
    }                  

    //=============================================================
    // MonoBehavior Functions
    //=============================================================
    public void Update()
    {
        if (_chapterSelectorRectTransform != null)
        {
            // 60/2 is integer 30, so the exponent is deltaTime in 1/30 s units. At 30 fps, 1 -
            // 0.8^1 = 0.2. At 60 fps, 1 - 0.8^0.5 ≈ 0.106 per frame, which totals the same 0.2
            // over two frames, so the speed does not depend on frame rate.
            float dt = 1 - Mathf.Pow(1 - ChapterSelectorInterpolationSpeed, Time.deltaTime * (60/2));

            Vector2 oldPosition = _chapterSelectorRectTransform.anchoredPosition;
            oldPosition.x += (_targetX - oldPosition.x) * dt;
            _chapterSelectorRectTransform.anchoredPosition = oldPosition;
        }
    }
    
    //=============================================================
    // UI Functions
    //=============================================================
    public void ChapterSelectLeftButtonClicked()
    {
        // Clamped at 0, so on the first chapter the target is the current one and SelectChapter
        // ignores it.
        int selectedChapterIndex = _currentWorldIndex - 1;

        if (selectedChapterIndex < 0)
        {
            selectedChapterIndex = 0;
        }

        // The first entry whose ChapterIndex matches ends the search; if that chapter is locked,
        // nothing changes.
        foreach (KeyValuePair<string, ChapterEntry> chapterEntry in _worldInstances)
        {
            if (chapterEntry.Value.ChapterIndex == selectedChapterIndex)
            {
                if (chapterEntry.Value.IsUnlocked == true)
                {
                    SelectChapter(chapterEntry.Key);
                }
            
                break;
            }
        }
    }
    
    public void ChapterSelectRightButtonClicked()
    {
        // The upper clamp uses the entry count, which matches the indices only when they run 0 to
        // Count-1.
        int selectedChapterIndex = _currentWorldIndex + 1;

        if (selectedChapterIndex >= _worldInstances.Count)
        {
            selectedChapterIndex = _worldInstances.Count - 1;
        }

        foreach (KeyValuePair<string, ChapterEntry> chapterEntry in _worldInstances)
        {
            if (chapterEntry.Value.ChapterIndex == selectedChapterIndex)
            {
                if (chapterEntry.Value.IsUnlocked == true)
                {
                    SelectChapter(chapterEntry.Key);
                }

                break;
            }
        }
    }
    
    //=============================================================
    // Private Functions
    //=============================================================
    private void SetChapterSelectorTargetPosition(bool hardSet = false)
    {
        ChapterEntry worldEntry;
        // Leaves _targetX unchanged when the current world has no entry.
        if (_worldInstances.TryGetValue(_currentWorldId, out worldEntry))
        {
            RectTransform entryRectTransform = worldEntry.gameObject.GetComponent<RectTransform>();
            _targetX = entryRectTransform.anchoredPosition.x;

            // A hard set moves the highlight at once; otherwise Update eases it toward _targetX.
            if (hardSet == true && _chapterSelectorRectTransform != null)
            {
                Vector2 position = _chapterSelectorRectTransform.anchoredPosition;
                position.x = _targetX;
                _chapterSelectorRectTransform.anchoredPosition = position;
            }
        }
    }

    private void Clear()
    {
        foreach (KeyValuePair<string, ChapterEntry> worldInstance in _worldInstances)
        {
            // Destroys the chapter entry objects before the dictionary is emptied; only the
            // dictionary held references to them.
            Destroy(worldInstance.Value.gameObject);
        }
        _worldInstances.Clear();

        ClearLevelData();
    }

    private void ClearLevelData()
    {
        foreach (LevelSelectUnitEntry instance in _levelEnemyPreviewInstances)
        {
            Destroy(instance.gameObject);
        }
        _levelEnemyPreviewInstances.Clear();

        foreach (GameObject instance in _levelRewardInstances)
        {
            Destroy(instance);
        }
        _levelRewardInstances.Clear();

        // "???" stays visible until SelectLevel finds level data with a name.
        if (LevelName != null)
        {
            LevelName.text = "???";
        }
    }

    private void PopulateChapters()
    {
        if (ChapterPrefab != null && ChapterContainer != null)
        {
            CampaignData campaign = GameData.Content.GetData<CampaignData>(_currentCampaignId);
            if (campaign != null)
            {
                foreach (CampaignDataWorldData worldData in campaign.Worlds)
                {
                    // A world's chapter entry is skipped if the instance is null. This leaves a
                    // gap the arrow buttons cannot step past.
                    ChapterEntry instance = Instantiate(ChapterPrefab, ChapterContainer.transform) as ChapterEntry;
                    if (instance != null)
                    {
                        // A duplicate WorldKey in campaign.Worlds makes Add throw and stops the
                        // remaining worlds from being built.
                        _worldInstances.Add(worldData.WorldKey, instance);
                        instance.SetChapterIdAndChapterIndex(worldData.WorldKey, worldData.Index);
                        // Display order follows each world's Index rather than its place in
                        // campaign.Worlds.
                        instance.transform.SetSiblingIndex(worldData.Index);
                    }
                }
            }
        }
    }

    private void PopulateMap()
    {
        // Stays -1 when the selected world has no chapter entry, and is passed to the map as the
        // world number.
        int chapterNumber = -1;

        ChapterEntry chapterEntry;
        if (_worldInstances.TryGetValue(_currentWorldId, out chapterEntry) == true)
        {
            chapterNumber = chapterEntry.ChapterNumber;
        }

        if (Map != null)
        {
            Map.SetWorldIdAndNumber(_currentWorldId, chapterNumber);
        }

        // Passing false makes the map snap to the level instead of scrolling. An empty
        // _currentLevelId only clears the details.
        SelectLevel(_currentLevelId, false);
    }

    private void PopulateLevelData()
    {
        if (RewardPrefab != null && RewardContainer != null)
        {
            // Rewards come from the world's drop table, so every level in a world shows the same
            // rewards.
            WorldData world = GameData.Content.GetData<WorldData>(_currentWorldId);
            if (world != null)
            {
                DropTableData table = GameData.Content.GetData<DropTableData>(world.DropTableId);
                if (table != null)
                {
                    foreach (Table item in table.Tables)
                    {
                        // Each entity key in each sub-table becomes its own reward entry. Two
                        // tables with three keys each give six entries.
                        foreach (string entityKey in item.EntityKeys)
                        {
                            CampaignSelectRewardEntry instance = Instantiate(RewardPrefab, RewardContainer.transform) as CampaignSelectRewardEntry;
                            if (instance != null)
                            {
                                _levelRewardInstances.Add(instance.gameObject);
                                instance.SetRewardType(item.RewardType, entityKey);
                            }
                        }
                    }
                }
            }
        }

        if (EnemyPrefab != null && EnemyContainer != null)
        {
            LevelData level = GameData.Content.GetData<LevelData>(_currentLevelId);
            if (level != null)
            {
                foreach (KeyValuePair<string, LevelEnemyData> levelEnemyData in level.Enemies)
                {
                    // Enemies with a negative PreviewIndex are left out of the preview.
                    if (levelEnemyData.Value.PreviewIndex >= 0)
                    {
                        LevelSelectUnitEntry instance = Instantiate(EnemyPrefab, EnemyContainer.transform) as LevelSelectUnitEntry;
                        if (instance != null)
                        {
                            _levelEnemyPreviewInstances.Add(instance);
                            instance.Initialize(levelEnemyData.Value.EntityKey, levelEnemyData.Value.Grade, levelEnemyData.Value.Grade, levelEnemyData.Value.Level, levelEnemyData.Value.PreviewIndex);
                        }
                    }
                }
            }
            
            // Runs after every instance exists, so each entry's sibling index can refer to others.
            // ClearLevelData always runs first, so only this level's entries are here.
            foreach (LevelSelectUnitEntry entry in _levelEnemyPreviewInstances)
            {
                entry.transform.SetSiblingIndex(entry.Index);
            }
        }
    }

    //=============================================================
    // Event Functions
    //=============================================================
    private void OnSelectChapter(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // A missing ChapterIdString key makes the dictionary indexer throw; a non-string value
        // makes the cast throw.
        string chapterId = (string)args[ChapterEntry.ChapterIdString];
        SelectChapter(chapterId);
    }
    
    private void SelectChapter(string chapterId)
    {
        if (string.IsNullOrEmpty(chapterId) == false && chapterId != _currentWorldId)
        {
            // Clears the old level's previews before the map and details are rebuilt for the new
            // chapter.
            ClearLevelData();
            
            ChapterEntry chapterEntry;
            // The old entry is deselected before _currentWorldId changes, because the lookup is by
            // that id.
            if (_worldInstances.TryGetValue(_currentWorldId, out chapterEntry) == true)
            {
                chapterEntry.Select = false;
            }
    
            _currentWorldId = chapterId;
    
            if (_worldInstances.TryGetValue(_currentWorldId, out chapterEntry) == true)
            {
                chapterEntry.Select = true;
                SetChapterSelectorTargetPosition();
                // Only updated when the new id has an entry, so the arrow buttons keep stepping
                // from the last valid chapter.
                _currentWorldIndex = chapterEntry.ChapterIndex;
            }

            // Taken before PopulateMap, which selects this level on the rebuilt map.
            _currentLevelId = GameData.Player.GetLastStartedLevelInWorld(chapterId);
            PopulateMap();
            
            Dictionary<string, object> eventArgs = new Dictionary<string, object>();
            eventArgs["showTitle"] = true;

            WorldData worldData = GameData.Content.GetData<WorldData>(_currentWorldId);

            if (worldData != null)
            {
                // For example, campaign "Alpha" and world "Desert" give "Alpha - Desert"; without
                // world data the title is "Alpha - ???".
                eventArgs["title"] = string.Format("{0} - {1}", _campaingName, worldData.Name);
            }
            else
            {
                eventArgs["title"] = string.Format("{0} - {1}", _campaingName, "???");
            }
            
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.UpdateTopBarTitle, eventArgs);
        }
    }
    
    private void OnSelectLevel(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // Reads the same key LevelInfoWindow.LevelIdString writes.
        string chapterId = (string)args["levelId"];
        SelectLevel(chapterId, true);
    }

    private void SelectLevel(string levelId, bool shouldScrollMap = true)
    {  
        // Runs even for an empty id, so an empty request leaves the details blank and the start
        // button on its previous level.
        ClearLevelData();
        
        if (string.IsNullOrEmpty(levelId) == false)
        {
            _currentLevelId = levelId;

            if (Map != null)
            {
                // Map clicks pass true and scroll smoothly; chapter changes pass false and snap.
                Map.SelectLevel(_currentLevelId, shouldScrollMap);
            }
            
            PopulateLevelData();

            if (LevelName != null)
            {
                LevelData level = GameData.Content.GetData<LevelData>(_currentLevelId);
                if (level != null)
                {
                    LevelName.text = level.Name;
                }
            }

            if (StartButton != null)
            {
                // Runs whether or not level data was found, so the button can point at an id that
                // has no LevelData.
                StartButton.SetLevelIdAndWorldId(_currentLevelId, _currentWorldId);
            }
        }
    }
}
