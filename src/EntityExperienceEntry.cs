/*
 * Animates one unit's experience gain on the results screen, counting XP up over a fixed time and
 * moving through levels as thresholds are crossed. Initialize stores the starting figures, spawns
 * the unit icon and resets the counter. Time only advances after TriggerCounting is called, and
 * SkipCounting jumps straight to the end. Each frame UpdateCounter turns the time passed into XP
 * and levels, and UpdateGraphics then pushes the slider, labels and level onto the UI. IsDone
 * turns true once the full time has passed, or at once when there is no XP to gain.
 */
using Simulation;
using UnityEngine;
using UnityEngine.UI;

public class EntityExperienceEntry : MonoBehaviour
{
    public GameObject UnitIconEntryPrefab;
    public GameObject UnitIconSlot;

    public Text LevelUpText;
    public GameObject GainedXPGroup;
    public Text GainedXPText;
    public Slider XPSlider;

    private UnitIconEntry _unitIconEntry;

    private string _entityId = string.Empty;
    private int _startLevel = 0;
    private int _starLevel = 0;
    /// <summary>
    /// XP already held within the starting level. It is set to 0 after the first level-up, because
    /// from then on any leftover comes only from the gained XP.
    /// </summary>
    private int _startXP = 0;
    private int _gainedXP = 0;

    private float _elapsedTime = 0;
    private float _progress = 0;

    private bool _done = false;

    /// <summary>
    /// Part of the gained XP already spent on levels that were passed. It is subtracted so that
    /// each count only looks at XP within the current level.
    /// </summary>
    private int _exchangedXP;

    private int _currentLevel;

    private float _levelProgress;

    /// <summary>
    /// Seconds the count takes to go from zero to the full gain.
    /// </summary>
    private const float TotalCountingTime = 4f;

    private bool _maxLevel = false;
    private bool _leveledUp = false;

    private bool _countingActive = false;

    public void Initialize(string entityId, int startLevel, int starLevel, int startXP, int gainedXP)
    {
        _entityId = entityId;
        _startLevel = startLevel;
        _starLevel = starLevel;
        _startXP = startXP;
        _gainedXP = gainedXP;

        if (UnitIconEntryPrefab != null && UnitIconSlot != null)
        {
            var inst = GameObject.Instantiate(UnitIconEntryPrefab, UnitIconSlot.transform);
            if (inst != null)
            {
                _unitIconEntry = inst.GetComponent<UnitIconEntry>();
                if (_unitIconEntry != null)
                {
                    _unitIconEntry.SetEntityId(_entityId);
                }
            }
        }

        BeginCounting();
    }

    public void TriggerCounting()
    {
        if (!_countingActive)
        {
            _countingActive = true;
            // With nothing to animate, the entry is finished at once and never waits for the
            // timer.
            if (_gainedXP == 0)
            {
                SkipCounting();
                _done = true;
            }
        }
    }

    public void BeginCounting()
    {
        _elapsedTime = 0;
        _progress = 0;
        _currentLevel = _startLevel;
        _exchangedXP = 0;
        UpdateCounter();
        UpdateGraphics();
    }

    public void SkipCounting()
    {
        // Setting the elapsed time to the full duration makes the next Update compute t = 1, which
        // is where _done is set.
        _elapsedTime = TotalCountingTime;
        _progress = 1;
        UpdateCounter();
        UpdateGraphics();
    }

    void Update()
    {
        if (_countingActive)
        {
            _elapsedTime += Time.deltaTime;
        }
       

        // This runs every frame, even before counting starts, so the display is refreshed with the
        // frozen elapsed time. Example: 1 s in gives a progress of 0.25.
        float t = _elapsedTime / TotalCountingTime;

        _progress = Mathf.Clamp01(t);

        UpdateCounter();
        UpdateGraphics();

        if (t >= 1)
        {
            _done = true;
        }
    }

    void UpdateCounter()
    {
        // XP shown so far, rounded up. With 100 gained and a progress of 0.25, this is 25.
        int gainedXP = Mathf.CeilToInt(_gainedXP * _progress);

        // iterate as long as we want to for each level that is passed by the gainedXP
        bool done = false;
        // The level and the exchanged XP persist between calls, so each call only handles levels
        // newly crossed since the last frame. Example: start with 30 XP, gain 100, and need 80 for
        // the level. Current is 130, so the level goes up, exchanged becomes 50 and start XP
        // becomes 0. On the next pass current is 50; if the new level needs 120, the loop stops
        // with a progress of 50/120.
        while (!done)
        {
            int current = _startXP + gainedXP - _exchangedXP;
            int XPForLevel = ProgressionHelpers.GetXPForLevel(_currentLevel, _starLevel);
            int maxLevel = ProgressionHelpers.GetMaxLevel(_starLevel);
            if (current >= XPForLevel)
            {
                if (_currentLevel < maxLevel)
                {
                    _currentLevel++;
                    _exchangedXP += XPForLevel - _startXP;
                    _startXP = 0;
                    _leveledUp = true;
                }
                else if (_currentLevel == maxLevel)
                {
                    // max level
                    // stop iterating
                    _maxLevel = true;
                    done = true;

                    _levelProgress = 1.0f;
                }
            }
            else
            {
                done = true;
                // Current is below the level's requirement here, so this fraction stays below 1.
                _levelProgress = (float)current / XPForLevel;
            }
        }
    }

    void UpdateGraphics()
    {
        if (XPSlider != null)
        {
            XPSlider.value = _levelProgress;
        }

        if (LevelUpText != null)
        {
            // The max level label takes precedence over the level-up label.
            if (_maxLevel)
            {
                LevelUpText.text = "MAX LEVEL";
            }
            else if (_leveledUp)
            {
                LevelUpText.text = "LEVEL UP";
            }
            else
            {
                LevelUpText.text = string.Empty;
            }
        }

        if (GainedXPText != null && GainedXPGroup != null)
        {
            if (_maxLevel)
            {
                GainedXPGroup.SetActive(false);
            }
            else
            {
                GainedXPGroup.SetActive(true);
                // Shows the full gain, not the animated amount.
                GainedXPText.text = _gainedXP.ToString();
            }
        }

        if (_unitIconEntry != null)
        {
            // Keeps the icon showing the level reached so far rather than the entity's stored
            // level.
            _unitIconEntry.OverrideLevel(_currentLevel);
        }
    }

    public bool IsDone()
    {
        return _done;
    }
}
