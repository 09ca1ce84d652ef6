/*
 * Drives a Unity panel where the player feeds up to five material units into one main unit to
 * raise its XP, or evolves that unit, with a before/after stat preview and an animated result.
 * SetEntityId picks the main unit, and click events routed through QueuedEventManager fill or
 * empty the five material slots. Every change funnels into RefreshSelection, which recomputes
 * buttons, highlights and the preview. The power-up and evolve buttons snapshot the unit's stats,
 * raise a network event and wait; the matching completion event opens the result view, and Update
 * then animates the gained XP over time.
 */
using Prilalio.Events;
using Prilalio.Json;
using Prilalio.Networking.Gamesparks.Events;
using Simulation;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every stat figure here uses one recipe: the unit's base stat from its EntityData, scaled by
/// level and grade, with HP derived from scaled CON. The preview, the snapshot, the evolution
/// result and the per-frame animation each repeat it, so a change to the formula must be made in
/// all of them.
/// </summary>
public class CharacterCollectionPowerUpPanel : MonoBehaviour {
    /// <summary>
    /// Instantiated once per player entity under PowerUpMaterialList; an instance is only tracked
    /// in _units when it carries a CharacterCollectionMaterialUnitEntry component.
    /// </summary>
    public GameObject MaterialUnitEntryPrefab;

    /// <summary>
    /// Slot i displays _chosenMaterialId[i]; RefreshSelection indexes both arrays with the same
    /// index, so this array must hold no more than five entries.
    /// </summary>
    public CharacterCollectionScreenSelectedUnitEntry[] PowerUpSlot = new CharacterCollectionScreenSelectedUnitEntry[5];

    public GameObject PowerUpMaterialPanel;
    /// <summary>
    /// Parent transform that PopulateMaterialList instantiates the material entries under.
    /// </summary>
    public GameObject PowerUpMaterialList;

    /// <summary>
    /// Interactable only when CheckPowerupRequirements passes and the player's MANA amount covers
    /// the cost; the text shows that cost.
    /// </summary>
    public Button PowerUpButton;
    public Text PowerUpButtonText;

    /// <summary>
    /// Interactable only when CheckEvolutionRequirements passes and MANA covers the evolution cost;
    /// the text shows that cost.
    /// </summary>
    public Button EvolveButton;
    public Text EvolveButtonText;

    /// <summary>
    /// Result view widgets. The before texts are fixed from the snapshot in
    /// InitializeViewResultAnimation, while the slider, XP text and after texts are rewritten frame
    /// by frame by Update during a power-up animation.
    /// </summary>
    public GameObject PowerUpResultPanel;
    public Slider PowerUpResultXPSlider;
    public Text PowerUpResultXPText;
    public Text PowerUpResultLevelBeforeText;
    public Text PowerUpResultLevelAfterText;
    public Text PowerUpResultHPBeforeText;
    public Text PowerUpResultHPAfterText;
    public Text PowerUpResultATKBeforeText;
    public Text PowerUpResultATKAfterText;
    public Text PowerUpResultARMBeforeText;
    public Text PowerUpResultARMAfterText;
    public Text PowerUpResultPENBeforeText;
    public Text PowerUpResultPENAfterText;

    /// <summary>
    /// Preview widgets filled by RefreshComparisonPreview; the comparison panel is shown only in
    /// the ChoosingMaterial state.
    /// </summary>
    public GameObject PreviewPowerUpPanel;
    public GameObject PreviewPowerUpComparisonPanel;
    public Slider PreviewPowerUpXPSlider;
    public Text PreviewPowerUpXPText;
    public Text PreviewPowerUpLevelBeforeText;
    public Text PreviewPowerUpLevelAfterText;
    public Text PreviewPowerUpHPBeforeText;
    public Text PreviewPowerUpHPAfterText;
    public Text PreviewPowerUpATKBeforeText;
    public Text PreviewPowerUpATKAfterText;
    public Text PreviewPowerUpARMBeforeText;
    public Text PreviewPowerUpARMAfterText;
    public Text PreviewPowerUpPENBeforeText;
    public Text PreviewPowerUpPENAfterText;

    /// <summary>
    /// Material unit id per slot, null when empty, with indexes matching PowerUpSlot.
    /// OnClickMaterialUnit fills the lowest empty index first, and ClearIngredients nulls every
    /// entry on each entry into ChoosingMaterial.
    /// </summary>
    private string[] _chosenMaterialId = new string[5];
    /// <summary>
    /// List entries keyed by player entity id, rebuilt wholesale by PopulateMaterialList.
    /// </summary>
    private Dictionary<string,CharacterCollectionMaterialUnitEntry> _units = new Dictionary<string, CharacterCollectionMaterialUnitEntry>();

    /// <summary>
    /// Starts as None, so SetEntityId does not reset the selection before the panel has first
    /// entered a state.
    /// </summary>
    private State _state = State.None;
    /// <summary>
    /// Main unit id. IsSelected and SetEntityId call Equals on it, so it must not be null.
    /// </summary>
    private string _entityId = string.Empty;

    // These values hold cached level and XP information as we apply the power
    // up. We need to do this as all of the information is stored on the
    // player_entity object ... so once we get the count back from the network
    // we've already updated the xp/levels. Therefore we need to store the
    // before/after XP and level numbers in order to do our animation.
    private int _backedUpLevel = 0;
    private int _backedUpGrade = 0;
    private int _backedUpXP = 0;
    /// <summary>
    /// XP gained as reported by the power-up response; Update spreads this amount over
    /// ResultAnimationTime.
    /// </summary>
    private int _backedUpXPGained = 0;
    private int _backedUpHP = 0;
    private int _backedUpATK = 0;
    private int _backedUpARM = 0;
    private int _backedUpPEN = 0;
    /// <summary>
    /// Set by the completion handlers before entering ViewingResult. When true,
    /// InitializeViewResultAnimation shows the final evolved stats at once and Update skips the XP
    /// animation.
    /// </summary>
    private bool _wasEvolution = false;

    /// <summary>
    /// Running total of XP already applied to the animation, so each frame adds only the
    /// difference. Example: with 500 gained, after 1.0 s the target is round(0.4 × 500) = 200; if
    /// the last frame reached 180, this frame adds 20.
    /// </summary>
    private int _lastTotalAnimatedXP = 0;
    private float _resultAnimationTimer = 0.0f;
    /// <summary>
    /// Seconds the whole XP gain takes to animate.
    /// </summary>
    private const float ResultAnimationTime = 2.5f;

    /// <summary>
    /// XP and level the animation has reached, seeded from the snapshot and advanced by Update.
    /// </summary>
    private int _animatedXP = 0;
    private int _animatedLevel = 0;

    /// <summary>
    /// ChoosingMaterial shows the material and preview panels; ShowingUpgradeAnimation hides all
    /// three panels while a response is awaited; ViewingResult shows only the result panel; Hidden
    /// hides all. SetState has no case for Count or None, so setting either only stores it and
    /// refreshes.
    /// </summary>
    private enum State
    {
        ChoosingMaterial,
        ShowingUpgradeAnimation,
        ViewingResult,
        Hidden,
        Count,
        None
    }

    /// <summary>
    /// Registers the four event handlers and builds the material list. In Unity's lifecycle
    /// OnEnable runs before Start on first activation, so the first RefreshSelection sees an empty
    /// _units; PopulateMaterialList refreshes again once the entries exist.
    /// </summary>
    public void Start() {
        // Setup our listeners
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CharacterCollectionScreenClickSelectedMaterialUnit, OnClickSelectedUnit);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CharacterCollectionScreenClickMaterialUnit, OnClickMaterialUnit);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Powerup_Completed, OnPowerUp_Complete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Evolve_Completed, OnEvolve_Complete);

        PopulateMaterialList();
    }

    /// <summary>
    /// Removes exactly the handlers added in Start, so no handler stays registered for a destroyed
    /// panel.
    /// </summary>
    public void OnDestroy() {
        // Clear listeners
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CharacterCollectionScreenClickSelectedMaterialUnit, OnClickSelectedUnit);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CharacterCollectionScreenClickMaterialUnit, OnClickMaterialUnit);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Powerup_Completed, OnPowerUp_Complete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Evolve_Completed, OnEvolve_Complete);
    }

    /// <summary>
    /// Each activation returns to material choice, which also empties the slots.
    /// </summary>
    public void OnEnable() {
        SetState(State.ChoosingMaterial);
    }

    public void OnDisable() {
        SetState(State.Hidden);
    }

    /// <summary>
    /// Only a real change of id resets to ChoosingMaterial and drops the chosen materials, and only
    /// in a state other than Hidden or None. While hidden the id is just stored, and OnEnable
    /// clears the slots when the panel next shows. Passing the same id keeps the current state,
    /// including an open result view.
    /// </summary>
    public void SetEntityId(string id) {
        // See if the entity changed at all, if so, go back to the material selection state
        string oldId = _entityId;
        _entityId = id;

        if(_state != State.Hidden && _state != State.None && !_entityId.Equals(oldId)) {
            SetState(State.ChoosingMaterial);
        }
    }

    /// <summary>
    /// Stores the state, toggles the three panels for it, and always ends with RefreshSelection so
    /// buttons and preview follow every transition. For ViewingResult,
    /// InitializeViewResultAnimation runs first, using the values snapshotted when the request was
    /// sent.
    /// </summary>
    private void SetState(State state) {
        _state = state;
        switch(state) {
            case State.ChoosingMaterial:
                // When we go back to this state, clear any ingredients.
                if(PowerUpMaterialPanel != null) {
                    PowerUpMaterialPanel.SetActive(true);
                }

                if(PowerUpResultPanel != null) {
                    PowerUpResultPanel.SetActive(false);
                }

                if(PreviewPowerUpPanel != null) {
                    PreviewPowerUpPanel.SetActive(true);
                }

                // The slots are emptied here, and the RefreshSelection at the end of SetState
                // redraws them empty and re-prices both buttons.
                ClearIngredients();
                break;
            case State.Hidden:
                if(PowerUpMaterialPanel != null) {
                    PowerUpMaterialPanel.SetActive(false);
                }

                if(PowerUpResultPanel != null) {
                    PowerUpResultPanel.SetActive(false);
                }

                if(PreviewPowerUpPanel != null) {
                    PreviewPowerUpPanel.SetActive(false);
                }
                break;
            case State.ShowingUpgradeAnimation:
                // Do nothing more here... the events will trigger the
                //  change to the "ViewingResult" state.
                if(PowerUpMaterialPanel != null) {
                    PowerUpMaterialPanel.SetActive(false);
                }

                if(PowerUpResultPanel != null) {
                    PowerUpResultPanel.SetActive(false);
                }

                if(PreviewPowerUpPanel != null) {
                    PreviewPowerUpPanel.SetActive(false);
                }
                break;
            case State.ViewingResult:
                // Reads _wasEvolution, so the completion handler must set it before switching to
                // this state.
                InitializeViewResultAnimation();

                if(PowerUpMaterialPanel != null) {
                    PowerUpMaterialPanel.SetActive(false);
                }

                if(PowerUpResultPanel != null) {
                    PowerUpResultPanel.SetActive(true);
                }

                if(PreviewPowerUpPanel != null) {
                    PreviewPowerUpPanel.SetActive(false);
                }
                break;
        }

        RefreshSelection();
    }

    private void ClearIngredients() {
        for(int i = 0; i < _chosenMaterialId.Length; i++) {
            _chosenMaterialId[i] = null;
        }
    }

    /// <summary>
    /// Recomputes all selection-dependent UI from _chosenMaterialId and _entityId without cached
    /// results, so it can follow any change. MANA is read fresh each call, and a missing MANA
    /// resource leaves both buttons non-interactable.
    /// </summary>
    private void RefreshSelection() {
        // Update our button states
        bool canEvolve = false;
        int evolutionIngredients = 0;
        int evolutionManaCost = 0;

        // The second out value is the unit's current grade when evolution is allowed and zero
        // otherwise.
        CheckEvolutionRequirements(out canEvolve, out evolutionIngredients, out evolutionManaCost);

        if(EvolveButton != null) {
            PlayerData_Resource manaResource = GameData.Player.GetResourceData("MANA");
            bool manaMet = manaResource != null && manaResource.Amount >= evolutionManaCost;
            EvolveButton.interactable = canEvolve && manaMet;
        }

        if(EvolveButtonText != null) {
            // Shows the cost even while the button is disabled; it is 0 whenever the unit cannot
            // evolve.
            EvolveButtonText.text = evolutionManaCost.ToString();
        }

        bool canPowerUp = false;
        int powerUpManaCost = 0;
        CheckPowerupRequirements(out canPowerUp, out powerUpManaCost);

        if(PowerUpButton != null) {
            PlayerData_Resource manaResource = GameData.Player.GetResourceData("MANA");
            bool manaMet = manaResource != null && manaResource.Amount >= powerUpManaCost;
            PowerUpButton.interactable = canPowerUp && manaMet;
        }

        if(PowerUpButtonText != null) {
            // Shows 0 when the main unit has no grade or no chosen material resolves to player
            // data.
            PowerUpButtonText.text = powerUpManaCost.ToString();
        }

        // Update the selected unit entries to reflect the chosen materials
        for(int i = 0; i < PowerUpSlot.Length; i++) {
            // Each slot gets its material id and is flagged when evolution is possible and its
            // index is below the grade from CheckEvolutionRequirements. At grade 3, slots 0, 1 and
            // 2 are flagged and slots 3 and 4 are not.
            PowerUpSlot[i].SetSelectedId(_chosenMaterialId[i], canEvolve && i < evolutionIngredients, evolutionIngredients);
        }

        // Update the material selection list to show the appropriate selection states
        foreach(KeyValuePair<string, CharacterCollectionMaterialUnitEntry> unit in _units) {
            // The main unit is marked as selected and each chosen material as a material; every
            // other entry is cleared of both marks.
            string id = unit.Key;
            unit.Value.SetSelected(IsSelected(id));
            unit.Value.SetMaterial(IsMaterial(id));
        }

        if(PreviewPowerUpComparisonPanel != null) {
            bool show = (_state == State.ChoosingMaterial);
            PreviewPowerUpComparisonPanel.SetActive(show);

            if(show) {
                RefreshComparisonPreview();
            }
        }
    }

    /// <summary>
    /// Builds the before/after preview for feeding the chosen materials into the main unit, and
    /// does nothing if the main unit's player or content data is missing, leaving the previous
    /// texts in place. Material XP is summed through GetXPFromEntityConversion and the level-up
    /// loop is replayed locally. If the unit can evolve right now, the after column shows the
    /// evolved unit instead.
    /// </summary>
    private void RefreshComparisonPreview() {
        PlayerData_Entity playerEntity = GameData.Player.GetEntityData(_entityId);
        if (playerEntity != null) {
            // Get the Entity - so we can get base stats of the unit.
            EntityData unit = GameData.Content.GetData<EntityData>(playerEntity.Key);
            if (unit != null) {
                // First, get the list of IDs of all materials (which aren't our unit nor NULL)
                List<string> IdList = new List<string>();
                // Slots may have gaps, so null or empty entries are skipped rather than ending the
                // scan.
                for (int i = 0; i < _chosenMaterialId.Length; i++) {
                    if (!string.IsNullOrEmpty(_chosenMaterialId[i])) {
                        IdList.Add(_chosenMaterialId[i]);
                    }
                }

                // Get our XP from these units.
                int gainedXP = 0;
                foreach (string chosenId in IdList) {
                    PlayerData_Entity playerMaterialEntity = GameData.Player.GetEntityData(chosenId);
                    // A material whose player data is missing adds no XP.
                    if (playerMaterialEntity != null) {
                        gainedXP += ProgressionHelpers.GetXPFromEntityConversion(
                            playerMaterialEntity.Grade,
                            playerMaterialEntity.Level,
                            playerMaterialEntity.Xp
                        );
                    }
                }

                // Find out where we are now.
                int currentLevel = playerEntity.Level;
                int currentGrade = playerEntity.Grade;
                int currentXP = playerEntity.Xp;

                int currentMaxHP = Simulation.CombatHelpers.GetHealthFromConstitution(
                    ScalingHelpers.GetScaledStat(
                        Simulation.Stat.CON,
                        Simulation.EntityHelpers.GetStatBaseValue(
                            Simulation.Stat.CON, unit
                        ),
                        playerEntity.Level,
                        playerEntity.Grade
                    )
                );
                int currentATK = ScalingHelpers.GetScaledStat(
                    Simulation.Stat.ATK,
                    Simulation.EntityHelpers.GetStatBaseValue(
                        Simulation.Stat.ATK, unit
                    ),
                    playerEntity.Level,
                    playerEntity.Grade
                );
                int currentARM = ScalingHelpers.GetScaledStat(
                    Simulation.Stat.ARM,
                    Simulation.EntityHelpers.GetStatBaseValue(
                        Simulation.Stat.ARM, unit
                    ),
                    playerEntity.Level,
                    playerEntity.Grade
                );
                int currentPEN = ScalingHelpers.GetScaledStat(
                    Simulation.Stat.PEN,
                    Simulation.EntityHelpers.GetStatBaseValue(
                        Simulation.Stat.PEN, unit
                    ),
                    playerEntity.Level,
                    playerEntity.Grade
                );

                // Now make the client-side calculations for where it'll take us
                int currentNeeded = ProgressionHelpers.GetXPForLevel(currentLevel, currentGrade);
                int maxLevel = ProgressionHelpers.GetMaxLevel(currentGrade);

                int newLevel = currentLevel;
                int newXP = currentXP + gainedXP;
                int newNeeded = currentNeeded;
                // Example: level 3 with 80 XP, 150 gained, 100 needed at level 3 and 120 at level
                // 4. 230 reaches level 4 with 130 left, then level 5 with 10 left. The loop stops
                // once the remainder falls below the next requirement or the grade's max level is
                // reached.
                while (newXP >= newNeeded && newLevel < maxLevel) {
                    // level up!
                    newLevel++;
                    newXP -= newNeeded;
                    newNeeded = ProgressionHelpers.GetXPForLevel(newLevel, currentGrade);
                }

                // This is the fraction of the next level plus the number of levels gained, so it
                // can exceed 1. Continuing the example with 150 needed at level 5 gives 10/150 + 2
                // ≈ 2.067, shown as 206.7%.
                float progressPercentRatio = (float)newXP / (float)newNeeded;
                progressPercentRatio = progressPercentRatio + (newLevel - currentLevel);

                // Evolution Calculations
                int newGrade = playerEntity.Grade;

                // At the cap, leftover XP stays in newXP and the loop stops, so the bar and text
                // below switch to full and MAX LEVEL.
                bool isMaxLevel = (newLevel >= maxLevel);
                {
                    bool canEvolve = false;
                    int evolutionIngredients = 0;
                    int evolutionManaCost = 0;

                    // Eligibility is judged on the unit as it stands now, not on newLevel, so a
                    // unit that only reaches max level through these materials still previews as a
                    // power-up.
                    CheckEvolutionRequirements(out canEvolve, out evolutionIngredients, out evolutionManaCost);
                    if (canEvolve) {
                        // after this completes, our new entity will be grade increased by 1,
                        // and at level 1 ... with 0 XP
                        newGrade = newGrade + 1;
                        newLevel = 1;
                        progressPercentRatio = 0.0f;

                        // We'll no longer be at max level
                        isMaxLevel = false;
                    }
                }

                int newMaxHP = Simulation.CombatHelpers.GetHealthFromConstitution(
                    ScalingHelpers.GetScaledStat(
                        Simulation.Stat.CON,
                        Simulation.EntityHelpers.GetStatBaseValue(
                            Simulation.Stat.CON, unit
                        ),
                        newLevel,
                        newGrade
                    )
                );

                int newATK = ScalingHelpers.GetScaledStat(
                    Simulation.Stat.ATK,
                    Simulation.EntityHelpers.GetStatBaseValue(
                        Simulation.Stat.ATK, unit
                    ),
                    newLevel,
                    newGrade
                );
                int newARM = ScalingHelpers.GetScaledStat(
                    Simulation.Stat.ARM,
                    Simulation.EntityHelpers.GetStatBaseValue(
                        Simulation.Stat.ARM, unit
                    ),
                    newLevel,
                    newGrade
                );
                int newPEN = ScalingHelpers.GetScaledStat(
                    Simulation.Stat.PEN,
                    Simulation.EntityHelpers.GetStatBaseValue(
                        Simulation.Stat.PEN, unit
                    ),
                    newLevel,
                    newGrade
                );

                string percentString = string.Format("{0:0.0}", progressPercentRatio * 100.0f);
                if (PreviewPowerUpXPSlider != null) {
                    PreviewPowerUpXPSlider.minValue = 0.0f;
                    PreviewPowerUpXPSlider.maxValue = 1.0f;
                    // Unity's Slider clamps its value to the 0–1 range, so a multi-level gain
                    // shows a full bar while the text keeps the larger percentage.
                    if (!isMaxLevel) {
                        PreviewPowerUpXPSlider.value = progressPercentRatio;
                    }
                    else {
                        // Note: as we max-leveled, the progress-ratio is now at "1", because we've more exp request
                        // to actually get to the next level.
                        PreviewPowerUpXPSlider.value = 1.0f;
                    }
                }
                if (PreviewPowerUpXPText != null) {
                    if (!isMaxLevel) {
                        PreviewPowerUpXPText.text = string.Format("{0}%", percentString);
                    }
                    else {
                        PreviewPowerUpXPText.text = "MAX LEVEL";
                    }
                }
                if (PreviewPowerUpLevelBeforeText != null) {
                    PreviewPowerUpLevelBeforeText.text = currentLevel.ToString();
                }
                if (PreviewPowerUpLevelAfterText != null) {
                    PreviewPowerUpLevelAfterText.text = newLevel.ToString();
                }
                if (PreviewPowerUpHPBeforeText != null) {
                    PreviewPowerUpHPBeforeText.text = currentMaxHP.ToString();
                }
                if (PreviewPowerUpHPAfterText != null) {
                    PreviewPowerUpHPAfterText.text = newMaxHP.ToString();
                }
                if (PreviewPowerUpATKBeforeText != null) {
                    PreviewPowerUpATKBeforeText.text = currentATK.ToString();
                }
                if (PreviewPowerUpATKAfterText != null) {
                    PreviewPowerUpATKAfterText.text = newATK.ToString();
                }
                if (PreviewPowerUpARMBeforeText != null) {
                    PreviewPowerUpARMBeforeText.text = currentARM.ToString();
                }
                if (PreviewPowerUpARMAfterText != null) {
                    PreviewPowerUpARMAfterText.text = newARM.ToString();
                }
                if (PreviewPowerUpPENBeforeText != null) {
                    PreviewPowerUpPENBeforeText.text = currentPEN.ToString();
                }
                if (PreviewPowerUpPENAfterText != null) {
                    PreviewPowerUpPENAfterText.text = newPEN.ToString();
                }
            }
        }
    }

    /// <summary>
    /// True only for the main unit's id.
    /// </summary>
    private bool IsSelected(string id) {
        return _entityId.Equals(id);
    }

    /// <summary>
    /// Linear scan of the five slots, skipping null entries.
    /// </summary>
    private bool IsMaterial(string id) {
        for(int i = 0; i < _chosenMaterialId.Length; i++) {
            if(_chosenMaterialId[i] != null && _chosenMaterialId[i].Equals(id)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Collects the non-empty slots in slot order; with none chosen, nothing is sent and the state
    /// is unchanged. The snapshot has to come before the event is raised, because the response
    /// updates the same player entity that the before values are read from.
    /// </summary>
    public void OnClickPowerUp() {
        List<string> chosenIdList = new List<string>();

        // Add the user chosen materials.
        for(int i = 0; i < _chosenMaterialId.Length; i++) {
            if(!string.IsNullOrEmpty(_chosenMaterialId[i])) {
                chosenIdList.Add(_chosenMaterialId[i]);
            }
        }

        if(chosenIdList.Count > 0) {
            // Store the current entity values so we can know what changed
            BackupCurrentSelectionValues();

            string mainId = _entityId;
            string[] chosenIds = chosenIdList.ToArray();

            // Only the main id and the material ids are sent. Mana and eligibility are not
            // re-checked in this method; they gate it through the button's interactable flag set
            // by RefreshSelection.
            EntityConversion.RaisePowerupEvent(mainId, chosenIds);

            // We can now await the response.
            SetState(State.ShowingUpgradeAnimation);
        }
    }

    /// <summary>
    /// Re-checks evolution eligibility before acting and also requires at least one chosen
    /// material, although only the main unit's id is passed to RaiseEvolutionEvent.
    /// </summary>
    public void OnClickEvolve() {
        bool eligable = false;
        int grade = 0;
        int cost = 0;
        CheckEvolutionRequirements(out eligable, out grade, out cost);

        // Now we can proceed with evolution
        if(eligable) {
            List<string> chosenIdList = new List<string>();

            // Add the user chosen materials.
            for(int i = 0; i < _chosenMaterialId.Length; i++) {
                if(!string.IsNullOrEmpty(_chosenMaterialId[i])) {
                    chosenIdList.Add(_chosenMaterialId[i]);
                }
            }

            if(chosenIdList.Count > 0) {
                // Store the current entity values so we can know what changed
                BackupCurrentSelectionValues();

                EntityConversion.RaiseEvolutionEvent(_entityId);

                // We can now await the response.
                SetState(State.ShowingUpgradeAnimation);
            }
        }
    }

    /// <summary>
    /// Leaves the result view; entering ChoosingMaterial empties the slots used by the last
    /// request.
    /// </summary>
    public void OnClickOk() {
        SetState(State.ChoosingMaterial);
    }

    /// <summary>
    /// Unity defers Destroy until the end of the frame, so the old entries remain for that frame.
    /// The dictionary is cleared at once, so the new entries can reuse the same ids as keys.
    /// </summary>
    private void ClearMaterialList() {
        // Destroy existing material unit entries in the list.
        foreach(KeyValuePair<string, CharacterCollectionMaterialUnitEntry> unit in _units) {
            Destroy(unit.Value.gameObject);
        }

        // Clear our dictionary so we can start re-populating
        _units.Clear();
    }

    /// <summary>
    /// Rebuilds the whole list from GetAllEntityData, sorted with PlayerData_Entity_Sorter,
    /// including the main unit itself, and reassigns slot indices. New entries start unmarked, and
    /// the final RefreshSelection restores the marks from _chosenMaterialId and _entityId, so a
    /// rebuild keeps the current choice.
    /// </summary>
    private void PopulateMaterialList() {
        // Clean out any existing items
        ClearMaterialList();

        // Initialize our slot entries
        for(int i = 0; i < PowerUpSlot.Length; i++) {
            if(PowerUpSlot[i] != null) {
                PowerUpSlot[i].SlotIndex = i;
            }
        }

        // Populate out material list
        if(MaterialUnitEntryPrefab != null && PowerUpMaterialList != null) {
            List<PlayerData_Entity> playerEntities = GameData.Player.GetAllEntityData();
            playerEntities.Sort(new PlayerData_Entity_Sorter());

            foreach(PlayerData_Entity playerEntity in playerEntities) {
                string id = playerEntity.Id;

                GameObject element = Object.Instantiate(MaterialUnitEntryPrefab, PowerUpMaterialList.transform);
                if(element != null) {
                    CharacterCollectionMaterialUnitEntry entry = element.GetComponent<CharacterCollectionMaterialUnitEntry>();
                    if(entry != null) {
                        // Dictionary.Add throws on a repeated key, so player entity ids must be
                        // unique.
                        _units.Add(id, entry);
                        entry.SetId(id);
                        entry.SetSelected(false);
                        entry.SetMaterial(false);
                    }
                }
            }
        }

        RefreshSelection();
    }

    /// <summary>
    /// Rebuilding rather than patching also re-sorts the entries. Chosen materials survive because
    /// they live in _chosenMaterialId, not in the entries. The flags argument is not inspected.
    /// </summary>
    public void OnPlayerDataChanged(PlayerData.DataTypeFlag flags) {
        // for now, just rebuild all of the units. This allows us to also sort them as needed as well.
        PopulateMaterialList();
    }

    /// <summary>
    /// Args must carry the slot number as a boxed int under "Slot", in the range 0–4. Clearing a
    /// slot leaves a gap, which the next added material fills first.
    /// </summary>
    public void OnClickSelectedUnit(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args) {
        // Determine which entry was clicked
        int slotIndex = (int)args["Slot"];

        // Set the chosen material for this slot to null and update the UI
        _chosenMaterialId[slotIndex] = null;
        RefreshSelection();
    }

    /// <summary>
    /// Toggles the clicked unit: the main unit is ignored, a chosen material is removed from its
    /// slot, and any other unit goes into the lowest empty slot. Example: slots [a, b, c, –, –],
    /// clicking b gives [a, –, c, –, –], then clicking d gives [a, d, c, –, –]. With all five slots
    /// full, a new unit is ignored.
    /// </summary>
    public void OnClickMaterialUnit(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args) {
        string clickedId = (string)args["Id"];

        // Determine clicked state.
        bool isSelected = IsSelected(clickedId);
        if(isSelected) {
            // The main unit was clicked, do nothing.
            return;
        }

        bool isMaterial = IsMaterial(clickedId);
        if(isMaterial) {
            // Remove this material from the list of chosen materials
            for(int i = 0; i < _chosenMaterialId.Length; i++) {
                if(clickedId.Equals(_chosenMaterialId[i])) {
                    _chosenMaterialId[i] = null;
                    break;
                }
            }
        }
        else {
            // Find the first available material slot
            int slotIndex = -1;
            for(int i = 0; i < _chosenMaterialId.Length; i++) {
                if(string.IsNullOrEmpty(_chosenMaterialId[i])) {
                    slotIndex = i;
                    break;
                }
            }

            if(slotIndex >= 0) {
                // Set this as the chosen material for the given slot
                _chosenMaterialId[slotIndex] = clickedId;
            }
        }

        // Refresh the material selection UI
        RefreshSelection();
    }

    /// <summary>
    /// Expects a bool under "success" and, on success, a JSONObject under "data" holding xpGained.
    /// _wasEvolution is cleared before SetState because InitializeViewResultAnimation, run inside
    /// SetState, and Update both read it.
    /// </summary>
    public void OnPowerUp_Complete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args) {
        bool successful = (bool)args["success"];

        // Go to the right place, based on response.
        if(successful) {
            bool parseSuccess = false;
            string parseError = string.Empty;

            int xpGained = 0;

            JSONObject message = (JSONObject)args["data"];
            JSONParserHelper.TryParseField(message, "xpGained", ref xpGained, ref parseSuccess, ref parseError);

            if(!parseSuccess) {
                _backedUpXPGained = xpGained;
            }

            _wasEvolution = false;
            SetState(State.ViewingResult);
        }
        else {
            // Go back to "choose material" state, for them to try again with different units.
            SetState(State.ChoosingMaterial);
        }
    }

    /// <summary>
    /// Nothing is read from the response data; the result view recomputes the evolved stats from
    /// the updated player entity.
    /// </summary>
    public void OnEvolve_Complete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args) {
        bool successful = (bool)args["success"];

        // Go to the right place, based on response.
        if(successful) {
            _wasEvolution = true;
            SetState(State.ViewingResult);
        }
        else {
            // Go back to "choose material" state, for them to try again with different units.
            SetState(State.ChoosingMaterial);
        }
    }

    /// <summary>
    /// Snapshots level, grade, XP and the four scaled stats of the main unit. If either lookup
    /// fails, the fields keep the values from the previous snapshot.
    /// </summary>
    private void BackupCurrentSelectionValues() {
        PlayerData_Entity playerEntity = GameData.Player.GetEntityData(_entityId);
        if (playerEntity != null) {
            // Get the Entity - so we can get base stats of the unit.
            EntityData unit = GameData.Content.GetData<EntityData>(playerEntity.Key);
            if (unit != null) {
                _backedUpLevel = playerEntity.Level;
                _backedUpGrade = playerEntity.Grade;
                _backedUpXP = playerEntity.Xp;

                int CON = ScalingHelpers.GetScaledStat(Simulation.Stat.CON, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.CON, unit), _backedUpLevel, _backedUpGrade);
                _backedUpHP = Simulation.CombatHelpers.GetHealthFromConstitution(CON);
                _backedUpATK = ScalingHelpers.GetScaledStat(Simulation.Stat.ATK, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.ATK, unit), _backedUpLevel, _backedUpGrade);
                _backedUpARM = ScalingHelpers.GetScaledStat(Simulation.Stat.ARM, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.ARM, unit), _backedUpLevel, _backedUpGrade);
                _backedUpPEN = ScalingHelpers.GetScaledStat(Simulation.Stat.PEN, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.PEN, unit), _backedUpLevel, _backedUpGrade);
            }
        }
    }

    /// <summary>
    /// For a power-up, the after values start equal to the snapshot, and Update animates them
    /// upward. For an evolution, they come from the already updated entity and are shown at once
    /// with an empty bar. Resetting the timer and counters here restarts the animation on each
    /// entry into ViewingResult.
    /// </summary>
    private void InitializeViewResultAnimation() {
        int maxLevel = ProgressionHelpers.GetMaxLevel(_backedUpGrade);
        int neededXP = ProgressionHelpers.GetXPForLevel(_backedUpLevel, _backedUpGrade);
        // Starting bar position from the snapshot: 40 XP of 160 needed gives 0.25, shown as 25.0%.
        float progressPercentRatio = (float)_backedUpXP / (float)neededXP;

        int newMaxHP = _backedUpHP;
        int newATK = _backedUpATK;
        int newARM = _backedUpARM;
        int newPEN = _backedUpPEN;
        int newLevel = _backedUpLevel;

        // If this was an evolution, some vars slightly differ
        if (_wasEvolution) {
            PlayerData_Entity playerEntity = GameData.Player.GetEntityData(_entityId);
            if (playerEntity != null) {
                // Get the Entity - so we can get base stats of the unit.
                EntityData unit = GameData.Content.GetData<EntityData>(playerEntity.Key);
                if (unit != null) {
                    newLevel = playerEntity.Level;

                    int CON = ScalingHelpers.GetScaledStat(Simulation.Stat.CON, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.CON, unit), playerEntity.Level, playerEntity.Grade);
                    newMaxHP = Simulation.CombatHelpers.GetHealthFromConstitution(CON);
                    newATK = ScalingHelpers.GetScaledStat(Simulation.Stat.ATK, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.ATK, unit), playerEntity.Level, playerEntity.Grade);
                    newARM = ScalingHelpers.GetScaledStat(Simulation.Stat.ARM, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.ARM, unit), playerEntity.Level, playerEntity.Grade);
                    newPEN = ScalingHelpers.GetScaledStat(Simulation.Stat.PEN, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.PEN, unit), playerEntity.Level, playerEntity.Grade);

                    progressPercentRatio = 0.0f;
                    maxLevel = ProgressionHelpers.GetMaxLevel(playerEntity.Grade);
                }
            }
        }

        string percentString = string.Format("{0:0.0}", progressPercentRatio * 100.0f);
        if(PowerUpResultXPSlider != null) {
            PowerUpResultXPSlider.minValue = 0.0f;
            PowerUpResultXPSlider.maxValue = 1.0f;
            PowerUpResultXPSlider.value = progressPercentRatio;
        }

        if(PowerUpResultXPText != null) {
            // Compares the snapshot level against maxLevel, which for an evolution is the cap of
            // the new grade.
            if(_backedUpLevel < maxLevel) {
                PowerUpResultXPText.text = string.Format("{0}%", percentString);
            }
            else {
                PowerUpResultXPText.text = "MAX LEVEL";
            }
        }

        if(PowerUpResultLevelBeforeText != null) {
            PowerUpResultLevelBeforeText.text = _backedUpLevel.ToString();
        }

        if(PowerUpResultLevelAfterText != null) {
            PowerUpResultLevelAfterText.text = newLevel.ToString();
        }

        if(PowerUpResultHPBeforeText != null) {
            PowerUpResultHPBeforeText.text = _backedUpHP.ToString();
        }

        if(PowerUpResultHPAfterText != null) {
            PowerUpResultHPAfterText.text = newMaxHP.ToString();
        }

        if(PowerUpResultATKBeforeText != null) {
            PowerUpResultATKBeforeText.text = _backedUpATK.ToString();
        }

        if(PowerUpResultATKAfterText != null) {
            PowerUpResultATKAfterText.text = newATK.ToString();
        }

        if(PowerUpResultARMBeforeText != null) {
            PowerUpResultARMBeforeText.text = _backedUpARM.ToString();
        }

        if(PowerUpResultARMAfterText != null) {
            PowerUpResultARMAfterText.text = newARM.ToString();
        }

        if(PowerUpResultPENBeforeText != null) {
            PowerUpResultPENBeforeText.text = _backedUpPEN.ToString();
        }

        if(PowerUpResultPENAfterText != null) {
            PowerUpResultPENAfterText.text = newPEN.ToString();
        }

        // Reset our XP gained counter
        _resultAnimationTimer = 0.0f;
        _lastTotalAnimatedXP = 0;
        _animatedXP = _backedUpXP;
        _animatedLevel = _backedUpLevel;
    }

    /// <summary>
    /// Animates gained XP only while viewing a power-up result; evolutions keep the static values.
    /// The timer advances only on frames where the main unit's data resolves.
    /// </summary>
    public void Update() {
        if (_state == State.ViewingResult && !_wasEvolution) {
            PlayerData_Entity playerEntity = GameData.Player.GetEntityData(_entityId);
            if (playerEntity != null) {
                // Get the Entity - so we can get base stats of the unit.
                EntityData unit = GameData.Content.GetData<EntityData>(playerEntity.Key);
                if (unit != null) {
                    _resultAnimationTimer += Time.deltaTime;

                    float percentTimePassed = Mathf.Clamp01(_resultAnimationTimer / ResultAnimationTime);
                    // Linear over time: with 500 gained, after 1.25 s of 2.5 s the target total is
                    // 250. Past 2.5 s the target stays at the full gain and changeThisFrame is 0,
                    // so the texts stop changing; with a gain of 0 they are never updated.
                    int totalXPAmountToAnimate = Mathf.RoundToInt(percentTimePassed * _backedUpXPGained);
                    int changeThisFrame = totalXPAmountToAnimate - _lastTotalAnimatedXP;
                    _lastTotalAnimatedXP = totalXPAmountToAnimate;

                    // Frames where rounding yields no new XP skip all recalculation.
                    if (changeThisFrame > 0) {
                        // The loop below matches the preview's level-up loop but runs
                        // incrementally from _animatedLevel at the snapshot grade, so a single
                        // frame can cross several levels.
                        int maxLevel = ProgressionHelpers.GetMaxLevel(_backedUpGrade);
                        int neededXP = ProgressionHelpers.GetXPForLevel(_animatedLevel, _backedUpGrade);

                        // Animated...
                        _animatedXP += changeThisFrame;

                        // Check for level-ups!
                        while (_animatedXP >= neededXP && _animatedLevel < maxLevel) {
                            // level up!
                            _animatedLevel++;
                            _animatedXP -= neededXP;
                            neededXP = ProgressionHelpers.GetXPForLevel(_animatedLevel, _backedUpGrade);
                        }

                        // Calculate our progress ratio
                        int currentNeeded = neededXP;
                        // At the level cap the bar is shown full, whatever XP is left over.
                        float progressPercentRatio = 1.0f;
                        if (_animatedLevel < maxLevel) {
                            // Make the calculation if we're not max level
                            progressPercentRatio = (float)_animatedXP / (float)currentNeeded;
                        }
                        string percentString = string.Format("{0:0.0}", progressPercentRatio * 100.0f);

                        if (PowerUpResultXPSlider != null) {
                            PowerUpResultXPSlider.minValue = 0.0f;
                            PowerUpResultXPSlider.maxValue = 1.0f;
                            PowerUpResultXPSlider.value = progressPercentRatio;
                        }

                        // Set our text object
                        if (PowerUpResultXPText != null) {
                            if (_backedUpLevel < maxLevel) {
                                PowerUpResultXPText.text = string.Format("{0}%", percentString);
                            }
                            else {
                                PowerUpResultXPText.text = "MAX LEVEL";
                            }
                        }

                        // Now recalculate all of the other stats
                        int CON = ScalingHelpers.GetScaledStat(Simulation.Stat.CON, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.CON, unit), _animatedLevel, _backedUpGrade);
                        // Stats are recomputed for the animated level at the snapshot grade; only
                        // the after texts change, and the before texts keep the snapshot values.
                        int newMaxHP = Simulation.CombatHelpers.GetHealthFromConstitution(CON);
                        int newATK = ScalingHelpers.GetScaledStat(Simulation.Stat.ATK, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.ATK, unit), _animatedLevel, _backedUpGrade);
                        int newARM = ScalingHelpers.GetScaledStat(Simulation.Stat.ARM, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.ARM, unit), _animatedLevel, _backedUpGrade);
                        int newPEN = ScalingHelpers.GetScaledStat(Simulation.Stat.PEN, Simulation.EntityHelpers.GetStatBaseValue(Simulation.Stat.PEN, unit), _animatedLevel, _backedUpGrade);

                        if (PowerUpResultLevelAfterText != null) {
                            PowerUpResultLevelAfterText.text = _animatedLevel.ToString();
                        }

                        if (PowerUpResultHPAfterText != null) {
                            PowerUpResultHPAfterText.text = newMaxHP.ToString();
                        }

                        if (PowerUpResultATKAfterText != null) {
                            PowerUpResultATKAfterText.text = newATK.ToString();
                        }

                        if (PowerUpResultARMAfterText != null) {
                            PowerUpResultARMAfterText.text = newARM.ToString();
                        }

                        if (PowerUpResultPENAfterText != null) {
                            PowerUpResultPENAfterText.text = newPEN.ToString();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// eligable becomes true only when the main unit is at exactly its grade's max level, its grade
    /// is below 6 and its Subgrade equals its Grade. grade then returns that grade, and cost comes
    /// from GetEvolutionCost. Otherwise the outputs stay false and 0. Chosen materials play no part
    /// in this check.
    /// </summary>
    private void CheckEvolutionRequirements(out bool eligable, out int grade, out int cost) {
        eligable = false;
        grade = 0;
        cost = 0;

        PlayerData_Entity playerEntity = GameData.Player.GetEntityData(_entityId);
        if(playerEntity != null) {
            // Get the Entity - so we can get base stats of the unit.
            EntityData unit = GameData.Content.GetData<EntityData>(playerEntity.Key);
            if(unit != null) {
                // Determine if we're max_level and subgrade == grade. If so, allow some evolution.
                int maxLevel = ProgressionHelpers.GetMaxLevel(playerEntity.Grade);
                if (playerEntity.Level == maxLevel && playerEntity.Grade < 6 && playerEntity.Subgrade == playerEntity.Grade) {
                    // Note: if player grade is 6, this means Legendary ... and is therefore not eligable to be evolved further.
                    eligable = true;

                    // Our grade is the player's current grade...
                    grade = playerEntity.Grade;
                }
            }
        }

        if (eligable) {
            cost = ProgressionHelpers.GetEvolutionCost(grade);
        }
    }

    /// <summary>
    /// Eligible as soon as one chosen material resolves to player data. cost sums
    /// GetPowerUpCost(main grade, material grade) over those materials, so two materials costing 50
    /// and 80 give 130. A missing main unit or a grade of 0 or less returns not eligible with cost
    /// 0.
    /// </summary>
    private void CheckPowerupRequirements(out bool eligable, out int cost) {
        eligable = false;
        cost = 0;
        int mainGrade = 0;

        PlayerData_Entity playerEntity = GameData.Player.GetEntityData(_entityId);
        if (playerEntity != null) {
            // Get the Entity - so we can get base stats of the unit.
            EntityData unit = GameData.Content.GetData<EntityData>(playerEntity.Key);
            if (unit != null) {
                // We just need the grade ... to determine mana requirements.
                mainGrade = playerEntity.Grade;
            }
        }

        // If the "main" unit is invalid, return.
        if (mainGrade <= 0) {
            return;
        }

        // Get the IDs of all materials
        List<string> IdList = new List<string>();
        for (int i = 0; i < _chosenMaterialId.Length; i++) {
            if (!string.IsNullOrEmpty(_chosenMaterialId[i])) {
                IdList.Add(_chosenMaterialId[i]);
            }
        }

        // Now figure out all the mana required
        foreach (string chosenId in IdList) {
            PlayerData_Entity playerMaterialEntity = GameData.Player.GetEntityData(chosenId);
            if (playerMaterialEntity != null) {
                cost += ProgressionHelpers.GetPowerUpCost(mainGrade, playerMaterialEntity.Grade);
                eligable = true;
            }
        }
    }
}
