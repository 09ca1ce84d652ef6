/*
 * Shows how a power-up would change an entity: level, max level, XP bar and five stats, before and
 * after. Awake builds one stat row per previewed stat, blanks the window and subscribes to
 * PowerUpScreenPreviewInfo; each event names the entity, the XP to add, the target grade and
 * whether to animate. Without animation, the after values are projected from the stored data. With
 * animation, the stored data is taken as already changed, and Update replays the gain from the
 * cached level and XP over 1.5 seconds, re-caching at the end.
 */
using Prilalio.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Simulation;

public class PowerUpScreenPreviewInfoWindow : MonoBehaviour
{
    public Text CurrentLevelText;
    public Text NewLevelText;
    public GameObject NewLevelGroup;
    public GameObject MaxLevelInfoText;
    public Image CurrentLevelBackgroundImage;
    public Image NewLevelBackgroundImage;
    public GameObject NewMaxLevelInfoGroup;
    public Text NewMaxLevelCurrentLevelText;
    public Text NewMaxLevelNewLevelText;
    public CollectionInfoExpBar ExperienceBar;
    public GameObject StatsList;
    public PowerUpScreenTankStatEntry StatsEntryPrefab;
    
    /// <summary>
    /// Parallel to _previewedStats: slot i shows stat i and stays null when that stat has no
    /// StatData.
    /// </summary>
    private PowerUpScreenTankStatEntry[] _statEntries;
    private Stat[] _previewedStats = new Stat[] { Stat.HP, Stat.ATK, Stat.CON, Stat.PEN, Stat.ARM };

    private string _entityId = string.Empty;
    private int _addedXp = 0;
    private int _newGrade = 0;
    private bool _animating = false;
    private float _animationTime = 0f;
    private float _animationT = 0f;
    private const float AnimationTime = 1.5f;
    /// <summary>
    /// Level and XP recorded before a change; the animation starts from these values.
    /// </summary>
    private int _cachedLevel = 0;
    private int _cachedXp = 0;

    public void Awake()
    {
        Initialize();
        ClearPreviewInfo();
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.PowerUpScreenPreviewInfo, OnPreviewInfoChanged);
    }

    public void OnDestroy()
    {
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.PowerUpScreenPreviewInfo, OnPreviewInfoChanged);
    }

    public void Update()
    {
        if (_animating)
        {
            _animationTime += Time.deltaTime;
            var t = _animationTime / AnimationTime;
            t = Mathf.Clamp01(t);

            // At the end the cache is set to the stored values, which makes the replayed gain
            // zero, so the final frame shows the real level no matter what the last _animationT
            // was.
            if (t >= 1)
            {
                _animating = false;
                _animationTime = 0f;
                CacheCurrentBaseValues();
            }
            else
            {
                _animationT = t;
            }
            UpdatePreviewInfo();
        }
    }

    public void OnPreviewInfoChanged(ImmediateEventManager.ImmediateEventType type, Dictionary<string, object> args)
    {
        // Each of the four keys must be present with its exact type, or the lookup or the cast
        // throws.
        _entityId = (string)args["entityId"];
        _addedXp = (int)args["xp"];
        _newGrade = (int)args["new_grade"];
        _animating = (bool)args["anim"];
        _animationTime = 0f;
        _animationT = 0f;
        // An animated event keeps the old cache as its starting point, so the pre-change values
        // must already be cached by an earlier non-animated event or a finished animation.
        if (!_animating)
        {
            CacheCurrentBaseValues();
        }
        UpdatePreviewInfo();
    }

    private void CacheCurrentBaseValues()
    {
        var playerData = GameData.Player.GetEntityData(_entityId);
        // Missing data leaves the previous cache in place.
        if (playerData == null)
        {
            return;
        }
        var entityData = GameData.Content.GetData<EntityData>(playerData.Key);
        if (entityData == null)
        {
            return;
        }

        _cachedLevel = playerData.Level;
        _cachedXp = playerData.Xp;
    }

    private void UpdatePreviewInfo()
    {
        var playerData = GameData.Player.GetEntityData(_entityId);
        if (playerData == null)
        {
            return;
        }
        var entityData = GameData.Content.GetData<EntityData>(playerData.Key);
        if (entityData == null)
        {
            return;
        }

        var currentGrade = playerData.Grade;
        var currentSubgrade = playerData.Subgrade;
        var currentLevel = playerData.Level;
        var currentXp = playerData.Xp;
        var currentMaxLevel = ProgressionHelpers.GetMaxLevel(currentGrade);
        var newGrade = _newGrade;
        var newXp = 0;
        var newLevel = 1;
        var newMaxLevel = ProgressionHelpers.GetMaxLevel(newGrade);
        bool fullLevel = false;
        if (!_animating)
        {
            // A higher target grade previews a reset to level 1 with no XP.
            fullLevel = _newGrade > currentGrade;
            if (currentLevel == currentMaxLevel && currentGrade == currentSubgrade && currentGrade < 6)
            {
                //If at max level and has full subgrade, can reach the new grade immediately
                fullLevel = true;
                newGrade = currentGrade + 1;
            }
            if (!fullLevel)
            {
                newXp = currentXp + _addedXp;
                newLevel = currentLevel;
                // Adds XP level by level until it no longer covers the next level or newMaxLevel
                // is reached, with each step capped at currentMaxLevel. For example, level 3 with
                // 40 XP plus 100, needing 80 then 90: 140 becomes 60 at level 4, which stays below
                // 90.
                while (newXp >= ProgressionHelpers.GetXPForLevel(newLevel, currentGrade) && newLevel < newMaxLevel)
                {
                    newXp -= ProgressionHelpers.GetXPForLevel(newLevel, currentGrade);
                    newLevel = Mathf.Min(newLevel + 1, currentMaxLevel);
                }
            }
        }
        else
        {
            // Total XP gained between the cached and stored state: the rest of the cached level,
            // every full level in between, and the XP in the stored level. For example, cached
            // level 2 with 30 of 50, stored level 4 with 10, and level 3 needing 60 gives 20 + 60
            // + 10 = 90.
            var totalAddedXp = 0;
            if (currentLevel > _cachedLevel)
            {
                totalAddedXp += ProgressionHelpers.GetXPForLevel(_cachedLevel, currentGrade) - _cachedXp;
                for (int i = _cachedLevel + 1; i < currentLevel; ++i)
                {
                    totalAddedXp += ProgressionHelpers.GetXPForLevel(i, currentGrade);
                }
                totalAddedXp += currentXp;
            }
            else
            {
                totalAddedXp = currentXp - _cachedXp;
            }
            // The fraction reached so far is replayed from the cached state: halfway through the
            // 90 above, 45 is added to 30, and 75 rolls over into level 3 with 25.
            var expGained = Mathf.RoundToInt((float)totalAddedXp * _animationT);
            var baseLevelForDisplay = _cachedLevel;
            var baseXpForDisplay = _cachedXp + expGained;
            while (baseXpForDisplay >= ProgressionHelpers.GetXPForLevel(baseLevelForDisplay, currentGrade) && baseLevelForDisplay < currentMaxLevel)
            {
                baseXpForDisplay -= ProgressionHelpers.GetXPForLevel(baseLevelForDisplay, currentGrade);
                baseLevelForDisplay = Mathf.Min(baseLevelForDisplay + 1, currentMaxLevel);
            }
            currentLevel = baseLevelForDisplay;
            currentXp = baseXpForDisplay;

            // While animating, before and after are the same point, so stats and labels show no
            // change and the bar shows no extra levels.
            newLevel = baseLevelForDisplay;
            newXp = baseXpForDisplay;
        }

        if (_statEntries != null)
        {
            for (int i = 0; i < _statEntries.Length; ++i)
            {
                if (_statEntries[i] != null)
                {
                    var stat = _previewedStats[i];
                    // HP is scaled through CON and then converted to health, so both of its values
                    // come from constitution.
                    if (stat == Stat.HP)
                    {
                        stat = Stat.CON;
                    }
                    var baseStat = EntityHelpers.GetStatBaseValue(stat, entityData);
                    var currentStat = ScalingHelpers.GetScaledStat(stat, baseStat, currentLevel, currentGrade);
                    var newStat = ScalingHelpers.GetScaledStat(stat, baseStat, newLevel, newGrade);
                    if (_previewedStats[i] == Stat.HP)
                    {
                        currentStat = CombatHelpers.GetHealthFromConstitution(currentStat);
                        newStat = CombatHelpers.GetHealthFromConstitution(newStat);
                    }
                    _statEntries[i].SetValues(currentStat, newStat);
                }
            }
        }

        if (CurrentLevelText != null)
        {
            CurrentLevelText.text = currentLevel.ToString();
        }
        if (NewLevelText != null)
        {
            NewLevelText.text = newLevel.ToString();
        }
        if (NewLevelGroup != null)
        {
            NewLevelGroup.SetActive(newLevel != currentLevel);
        }
        if (MaxLevelInfoText != null)
        {
            MaxLevelInfoText.SetActive(newLevel == newMaxLevel);
        }

        if (NewMaxLevelInfoGroup != null)
        {
            // The two max levels can only differ when the grades differ, so both caps are shown
            // only on a grade change.
            NewMaxLevelInfoGroup.SetActive(currentMaxLevel != newMaxLevel);
        }
        if (NewMaxLevelCurrentLevelText != null)
        {
            NewMaxLevelCurrentLevelText.text = currentMaxLevel.ToString();
        }
        if (NewMaxLevelNewLevelText != null)
        {
            NewMaxLevelNewLevelText.text = newMaxLevel.ToString();
        }
        if (ExperienceBar != null)
        {
            var newLevelXp = ProgressionHelpers.GetXPForLevel(newLevel, newGrade);
            // Ratio of XP in the previewed level to what that level needs at the target grade: 60
            // of 90 gives 0.67, and 1.67 when one level is gained.
            var ratio = (float)newXp / (float)newLevelXp;
            if (!fullLevel)
            {
                ratio += (newLevel - currentLevel); //shows all the progress lost when rank up occurs between current and new progress
            }
            // The bar is marked full-level once the previewed level reaches the target grade's
            // max.
            ExperienceBar.Populate(ratio, newMaxLevel <= newLevel);
        }
        
        // Both level backgrounds take the colour of the entity's element.
        var color = ElementHelpers.GetColorFromElement(EnumHelpers.GetElementFromString(entityData.ElementKey));
        if (CurrentLevelBackgroundImage != null)
        {
            CurrentLevelBackgroundImage.color = color;
        }
        if (NewLevelBackgroundImage != null)
        {
            NewLevelBackgroundImage.color = color;
        }
    }

    /// <summary>
    /// Placeholder state used before any preview event: ?? labels, zeroed stats, an empty bar and
    /// white backgrounds.
    /// </summary>
    private void ClearPreviewInfo()
    {
        if (_statEntries != null)
        {
            for (int i = 0; i < _statEntries.Length; ++i)
            {
                if (_statEntries[i] != null)
                {
                    _statEntries[i].SetValues(0, 0);
                }
            }
        }

        if (CurrentLevelText != null)
        {
            CurrentLevelText.text = "??";
        }
        if (NewLevelText != null)
        {
            NewLevelText.text = "??";
        }
        if (NewLevelGroup != null)
        {
            NewLevelGroup.SetActive(false);
        }
        if (MaxLevelInfoText != null)
        {
            MaxLevelInfoText.SetActive(false);
        }
        if (NewMaxLevelInfoGroup != null)
        {
            NewMaxLevelInfoGroup.SetActive(false);
        }
        if (NewMaxLevelCurrentLevelText != null)
        {
            NewMaxLevelCurrentLevelText.text = "??";
        }
        if (NewMaxLevelNewLevelText != null)
        {
            NewMaxLevelNewLevelText.text = "??";
        }
        if (ExperienceBar != null)
        {
            ExperienceBar.Populate(0f, false);
        }
        if (CurrentLevelBackgroundImage != null)
        {
            CurrentLevelBackgroundImage.color = Color.white;
        }
        if (NewLevelBackgroundImage != null)
        {
            NewLevelBackgroundImage.color = Color.white;
        }
    }

    private void Initialize()
    {
        // Sized to the stat list before any prefab check, so the array exists after Awake even
        // when nothing can be spawned.
        _statEntries = new PowerUpScreenTankStatEntry[_previewedStats.Length];
        if (StatsEntryPrefab != null && StatsList != null)
        {
            for (int i = 0; i < _previewedStats.Length; ++i)
            {
                var statData = GameData.Content.GetData<StatData>(EnumHelpers.GetStatStringFromEnum(_previewedStats[i]));
                if (statData != null)
                {
                    _statEntries[i] = Instantiate(StatsEntryPrefab, StatsList.transform);
                    if (_statEntries[i] != null)
                    {
                        _statEntries[i].Initialize(statData);
                    }
                }
            }
        }
    }
}
