/*
 * Drives a screen where the player either trains the current unit with up to five other owned
 * units as material, or promotes it once it qualifies, and previews the stars that would result.
 * Clicks arrive as queued events and edit _chosenMaterialId. Each edit runs
 * RefreshMaterialSelection, which picks Train or Promote mode, prices the action against the MANA
 * resource and updates the buttons and list entries. RequestPreviewInfoUpdate then computes the
 * predicted grade, subgrade and XP and broadcasts them; the screen listens to that broadcast
 * itself, so OnPreviewInfoChanged redraws the stars. Pressing the action button may first raise a
 * confirmation popup, then sends a network request and ignores clicks in WaitingForResponse until
 * a completion event rebuilds the list and returns to Idle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Prilalio.Events;


public class PowerUpScreen : NavigationScreen
{
    // ************************ PUBLIC *******************************
    public MaterialUnitEntry MaterialUnitEntryPrefab = null;
    public GameObject MaterialUnitList = null;
    
    public Text TankNameText = null;
    
    /// <summary>
    /// Parent for the MaxNbrStars star instances made in Start; if it or StarEntryPrefab is null,
    /// no stars are made and UpdateStars skips every slot.
    /// </summary>
    public GameObject StarList = null;
    public PowerUpStar StarEntryPrefab = null;

    public GameObject TrainButtonGroup = null;
    public Button TrainButton = null;
    public Text TrainCostText = null;
    public GameObject TrainMaterialGroup;

    public GameObject PromoteButtonGroup = null;
    public Button PromoteButton = null;
    public Text PromoteCostText = null;

    /// <summary>
    /// All of these are shown when promotion is affordable and hidden otherwise; a null array or
    /// null entries are skipped.
    /// </summary>
    public GameObject[] PromoteButtonHighlightObjects = null;

    /// <summary>
    /// Applied to TrainCostText or PromoteCostText depending on whether the MANA amount covers the
    /// cost shown.
    /// </summary>
    public Color CostTextAffordColor;
    public Color CostTextNoAffordColor;
    
    public PowerUpEntityVisualization TankVisualization = null;
    /// <summary>
    /// Covers the preview at alpha 1 while a new unit's backdrop loads; FadeIn then brings it to 0
    /// over FadeInTime seconds and deactivates it.
    /// </summary>
    public CanvasGroup FadeInImageCanvasGroup = null;
    public float FadeInTime = 0.5f;

    // Sound Specifiers
    [Header("Sounds")]
    public string PlaceSound; // Used when placing a tank in a slot
    public string RemoveSound; // Used when removing a tank from a slot

    // ************************ PRIVATE ******************************
	// Mode state
    private const int NbrMaterialSlots = 5;
    /// <summary>
    /// Id of the unit being trained; it is replaced from GameData.Player.CurrentUnit in OnShow and
    /// OnUpdateEntityId.
    /// </summary>
    private string _entityId = "<fnerp>";
	/// <summary>
	/// Visualization objects created in the backdrop callback, kept so ClearSelectedUnit can
	/// destroy them.
	/// </summary>
	private List<GameObject> _instances = new List<GameObject>();
    /// <summary>
    /// List entries keyed by unit id; rebuilt by PopulateMaterialList and walked by
    /// RefreshMaterialSelection to set selected and enabled states.
    /// </summary>
    private Dictionary<string, MaterialUnitEntry> _units = new Dictionary<string, MaterialUnitEntry>();
    /// <summary>
    /// Id whose name, backdrop and visualization are currently loaded; PopulateUnitPreview skips
    /// reloading while it equals _entityId, and ClearSelectedUnit empties it to force the next
    /// load.
    /// </summary>
    private string _loadedEntityId = string.Empty;
    /// <summary>
    /// Handle returned by BackdropManager.LoadBackdrop and handed back to UnloadBackdrop.
    /// </summary>
    private int _loadedBackdropUid = -1;
    /// <summary>
    /// Slot i holds the id of the material placed in MaterialSlot[i], or null when open; the
    /// trained unit's id never lands here because clicks on it are ignored.
    /// </summary>
    private string[] _chosenMaterialId = new string[NbrMaterialSlots];
    /// <summary>
    /// Set by RefreshMaterialSelection; Promote makes list clicks do nothing, zeroes XP in the
    /// preview and picks the promote action for the button.
    /// </summary>
    private UpgradeMode _mode = UpgradeMode.Train;
    /// <summary>
    /// Loops over this array also index _chosenMaterialId with the same index, so it must not hold
    /// more than NbrMaterialSlots entries; null entries are skipped.
    /// </summary>
    public SelectedMaterialUnitEntry[] MaterialSlot = new SelectedMaterialUnitEntry[NbrMaterialSlots];
    private PowerUpStar[] _stars = new PowerUpStar[PowerUpScreen.MaxNbrStars];
    private int _newGrade = -1;
    private int _newSubGrade = -1;

    // State tracking
    private enum State { Idle, WaitingForResponse }
    /// <summary>
    /// WaitingForResponse is set after a train or promote request and goes back to Idle only in the
    /// completion callbacks; click handlers return while it is not Idle.
    /// </summary>
    private State _state = State.Idle;
    /// <summary>
    /// True between OnShow and OnHide; list building, selection refresh and preview requests return
    /// early while it is false.
    /// </summary>
    private bool _showing = false;

    private enum UpgradeMode { Train, Promote }

    // Event args
    public const string EntityIdString = "entityId";
    public const string GainedXpString = "xp";
    public const string NewSubGradeString = "new_subgrade";
    public const string NewGradeString = "new_grade";
    public const string AnimateString ="anim";
    public const string AnimateStarsString = "animStars";
    public const int MaxNbrStars = 6;

    /// <summary>
    /// Order matters: each value's integer is its index into WarningMessageTextUid, and None must
    /// stay last because the table is sized None + 1.
    /// </summary>
    enum WarningMessageReason
    {
        HigherGradeThanTrainedTank,
        FourPlusGradeForXpOnly,
        SameGradeForFullyUpgradedTank,
        ConsumeTankWithSubgradeHigherThanZero,
        MaxLeveTankProvidedlMaterialWillNotGrandXPOrGoldStar,
        None
    };

    /// <summary>
    /// Message text ids in enum order; the None entry is never read, because
    /// OnClickCheckForWarningMessages looks up only non-None reasons.
    /// </summary>
    static readonly int[] WarningMessageTextUid = new int[(int)WarningMessageReason.None + 1]
    {
        88,  //MessageUid_HigherGradeThanTrainedTank   // "The material tank you have provided is higher grade than the tank you are training.  You will only receive the XP from these tanks."
        89,  //MessageUid_FourPlusGradeForXpOnly       // "The material tank you have provided is 4-star or above and not the same as the tank you're training.  You will only receive the XP from this tank."
        90,  //MessageUid_SameGradeForFullyUpgradedTank// "The tank you are training is not eligible to train another tank of the same grade.  You will only receive the XP from these tanks."
        91,  //MessageUid_ConsumeTankWithSubgradeHigherThanZero // "You are consuming a tank with a subgrade higher than 0.  This action is irreversible."
        146, //MessageUid_MaxLeveTankProvidedlMaterialWillNotGrandXPOrGoldStar // "Providing a Max Level Material Tank will not grant XP or gold stars."
        -1,
    };
	// ***************************************************************
	// Generators and Destructors
	// ***************************************************************
	private void Start()
	{
		// Slot i gets SlotIndex i, matching the index used for _chosenMaterialId.
		InitializeMaterialSlots();
		InitializeStars();
		
		// Register for interested events
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PowerUpScreenClickMaterialUnit, OnClickMaterialUnit);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PowerUpScreenClickSelectedMaterialUnit, OnClickSelectedMaterialUnit);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Powerup_Completed, OnPowerUp_Complete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Evolve_Completed, OnEvolve_Complete);
        
        // Preview info comes through the immediate manager, which this screen also sends on, so
        // its own RequestPreviewInfoUpdate calls come back to OnPreviewInfoChanged.
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.PowerUpScreenPreviewInfo, OnPreviewInfoChanged);

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CollectionScreenUpdateEntityId, OnUpdateEntityId);

        // Unless OnShow has already run, _showing is still false here, so the list build, the
        // selection refresh and the preview request all return early; PopulateUnitPreview has no
        // such guard.
        PopulateMaterialList();
        ClearSelectedMaterials();
        PopulateUnitPreview();

        RequestPreviewInfoUpdate(false, false);
	}
	/// <summary>
	/// Removes each of the six listeners Start added, one for one.
	/// </summary>
	private void OnDestroy()
	{
		// Unregister for interested events
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PowerUpScreenClickMaterialUnit, OnClickMaterialUnit);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PowerUpScreenClickSelectedMaterialUnit, OnClickSelectedMaterialUnit);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Powerup_Completed, OnPowerUp_Complete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Evolve_Completed, OnEvolve_Complete);

        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.PowerUpScreenPreviewInfo, OnPreviewInfoChanged);

        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CollectionScreenUpdateEntityId, OnUpdateEntityId);
    }
	public override void OnShow()
	{
		_showing = true;

        // The unit to train is taken from the player's current unit every time the screen shows.
        _entityId = GameData.Player.CurrentUnit;

        PopulateMaterialList();
        // The selection is wiped on each show, so ids from an earlier visit are not reused;
        // ClearSelectedMaterials also runs RefreshMaterialSelection.
        ClearSelectedMaterials();
        PopulateUnitPreview();

        // Sent last, after the slots were emptied, so the preview reflects the unit with no
        // materials.
        RequestPreviewInfoUpdate(false, false);
	}
	public override void OnHide()
	{
        // Destroys the list entries and the visualization and unloads the backdrop; because
        // _loadedEntityId is emptied, the next OnShow reloads them.
        ClearMaterialList();
        ClearSelectedUnit();

        _showing = false;
	}
	private void InitializeMaterialSlots()
	{
		for (int i = 0; i < MaterialSlot.Length; ++i)
		{
			if (MaterialSlot[i] != null)
			{
				MaterialSlot[i].SlotIndex = i;
			}
		}
	}
    private void InitializeStars()
    {
        if (StarEntryPrefab != null && StarList != null)
        {
            for (int i = 0; i < MaxNbrStars; i++)
            {
                // Stars are made once for the life of the screen; after that UpdateStars only
                // switches them on or off and sets their state.
                _stars[i] = GameObject.Instantiate<PowerUpStar>(StarEntryPrefab, StarList.transform);

                if (_stars[i] != null)
                {
                    _stars[i].SetIndex(i);
                }
            }
        }
    }
    
	private void PopulateMaterialList()
	{
        if (!_showing)
        {
            return;
        }

	    // Entries from an earlier build are destroyed first; without this, _units.Add would throw
	    // on an id that is already present.
	    ClearMaterialList();

	    List<PlayerData_Entity> ownedEntities = GameData.Player.GetAllEntityData();
	    
	    // sort in reverse order so new units are added to the top of the list
        ownedEntities.Sort(new PlayerData_Entity_Sorter());

	    foreach (PlayerData_Entity entity in ownedEntities)
        {
            string id = entity.Id;
            
            // The unit being trained cannot be its own material, so it gets no entry.
            if (IsSelected(id))
            {
                continue;
            }

            MaterialUnitEntry unit = GameObject.Instantiate<MaterialUnitEntry>(MaterialUnitEntryPrefab, MaterialUnitList.transform);

            if (unit != null)
            {
                // Dictionary.Add throws on a repeated key, so GetAllEntityData must not return the
                // same id twice in one build.
                _units.Add(id, unit);

                // Set the entity info
                unit.SetId(id);
                // Entries start unselected; RefreshMaterialSelection later marks the ones whose
                // ids sit in slots.
                unit.SetSelected(false);
            }
        }
	}
    private void ClearMaterialList()
    {
        foreach (KeyValuePair<string, MaterialUnitEntry> pair in _units)
        {
        	GameObject.Destroy(pair.Value.gameObject);
        }
        _units.Clear();
    } 


    /// <summary>
    /// Empties all five slots, then refreshes the buttons, slot visuals and list entries; callers
    /// request a new preview themselves afterwards.
    /// </summary>
    public void ClearSelectedMaterials()
    {
        for(int i=0; i < _chosenMaterialId.Length; i++)
        {
            _chosenMaterialId[i] = null;
        }

        RefreshMaterialSelection();
    }
    /// <summary>
    /// Rebuilds every control that depends on the selection. Promotion takes precedence: when
    /// CheckEvolutionRequirements passes, the train controls and material area are hidden whatever
    /// materials are chosen. Both branches compare the MANA amount with the cost, and a missing
    /// MANA resource counts as unaffordable. The chosen branch is stored in _mode.
    /// </summary>
    private void RefreshMaterialSelection()
    {
        if (!_showing)
        {
            return;
        }

        bool eligibleForEvolution = false;
        int evolutionCost = 0;

        CheckEvolutionRequirements(out eligibleForEvolution, out evolutionCost);

        if (eligibleForEvolution)
        {
            if (TrainButtonGroup != null)
            {
                TrainButtonGroup.SetActive(false);
            }

            if (PromoteButtonGroup != null)
            {
                PromoteButtonGroup.SetActive(true);
            }

            if (TrainMaterialGroup != null)
            {
                TrainMaterialGroup.SetActive(false);
            }

            bool canPromote = false;

            // Example: a cost of 500 with 400 MANA leaves the promote button disabled, hides the
            // highlights and shows the cost in CostTextNoAffordColor.
            PlayerData_Resource manaData = GameData.Player.GetResourceData("MANA");

            if (manaData != null)
            {
                if (manaData.Amount >= evolutionCost)
                {
                    canPromote = true;
                }
            }

            if (PromoteButton != null)
            {
                if(canPromote)
                {
                    PromoteButton.interactable = true;
                    SetPromoteHighlightVisibility(true);
                }
                else
                {
                    PromoteButton.interactable = false;
                    SetPromoteHighlightVisibility(false);
                }
            }

            if (PromoteCostText != null)
            {
                PromoteCostText.text = evolutionCost.ToString();

                if (canPromote)
                {
                    PromoteCostText.color = CostTextAffordColor;
                }
                else
                {
                    PromoteCostText.color = CostTextNoAffordColor;
                }
            }

            _mode = UpgradeMode.Promote;
        }
        else
        {
            if (TrainButtonGroup != null)
            {
                TrainButtonGroup.SetActive(true);
            }

            if (PromoteButtonGroup != null)
            {
                PromoteButtonGroup.SetActive(false);
            }

            if (TrainMaterialGroup != null)
            {
                TrainMaterialGroup.SetActive(true);
            }

            bool eligibleForTraining = false;
            int powerupCost = 0;
            // With no materials the cost stays 0 and eligibility stays false, so the button
            // remains disabled even though zero is affordable.
            CheckPowerupRequirements(out eligibleForTraining, out powerupCost);

            bool canAfford = false;

            PlayerData_Resource manaData = GameData.Player.GetResourceData("MANA");

            if (manaData != null)
            {
                if (manaData.Amount >= powerupCost)
                {
                    canAfford = true;
                }
            }

            if (TrainButton != null)
            {
                // Needs both at least one material found in player data and enough MANA.
                TrainButton.interactable = eligibleForTraining && canAfford;
            }

            if (TrainCostText != null)
            {
                TrainCostText.text = powerupCost.ToString();

                if (canAfford)
                {
                    TrainCostText.color = CostTextAffordColor;
                }
                else
                {
                    TrainCostText.color = CostTextNoAffordColor;
                }
            }

            _mode = UpgradeMode.Train;
        }
        // Update all the slots
        for (int i = 0; i < MaterialSlot.Length; ++i)
        {
    		if (MaterialSlot[i] != null)
    		{
    			MaterialSlot[i].SetSelectedId(_chosenMaterialId[i]);
    		}
    	}
    	
    	PlayerData_Entity entityData = GameData.Player.GetEntityData(_entityId);
    	
    	// Mark the cells in the grid as selected or not
		if (entityData != null)
		{
            // Figure out if any slot is open or not
            bool anyOpen = false;

            // anyOpen becomes true at the first null or empty slot.
            foreach (string materialId in _chosenMaterialId)
            {
                if(string.IsNullOrEmpty(materialId))
                {
                    anyOpen = true;
                    break;
                }
            }
            
    		// When every slot is full, only the chosen entries stay enabled so they can be taken
    		// out. Otherwise entries are enabled only in Train mode, and only while the trained
    		// unit is not at max grade and max level.
    		foreach(KeyValuePair<string, MaterialUnitEntry> pair in _units)
    		{
				pair.Value.SetSelected(IsMaterial(pair.Key));

                pair.Value.SetEnabled(true);

                // If no slot is open, only the chosen materials stay enabled
                if(!anyOpen)
                {
                    pair.Value.SetEnabled(IsMaterial(pair.Key));
                }
                else
                {
                    pair.Value.SetEnabled((_mode != UpgradeMode.Promote && !IsMaxGradeAndMaxLevel(_entityId)));
                }
    		}
        }
	}
	/// <summary>
	/// Toggles a list entry into or out of the material slots. Input is ignored while a request is
	/// pending, in Promote mode, for the trained unit itself, and when the trained unit is at max
	/// grade and level. An entry already in a slot is removed; otherwise it goes into the
	/// lowest-index open slot, and if all five are full nothing changes.
	/// </summary>
	public void OnClickMaterialUnit( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
        if(_state != State.Idle)
            return;

        if (_mode != UpgradeMode.Train)
        {
            return;
        }
        
        // Which unit was clicked?
		string id = (string)args["Id"];

        // The event must carry the clicked entry's id as a string under "Id"; otherwise the cast
        // throws.
        bool isSelected = IsSelected(id);

        if (isSelected)
        {
           return;
        }

        if (IsMaxGradeAndMaxLevel(_entityId))
        {
            return;
        }

        bool isMaterial = IsMaterial(id);

        if (isMaterial)
        {
            for (int i = 0; i < _chosenMaterialId.Length;++i)
            {
                if (id.Equals(_chosenMaterialId[i]))
                {
                    _chosenMaterialId[i] = null;
                    if(!string.IsNullOrEmpty(RemoveSound))
                    {
                        ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.PlaySFX, "requestId", RemoveSound);
                    }
                    break;
                }
            }
        }
        else
        {
            // Look for a slot to put it in
            int open = -1;
            // Example: with slots [a, null, c, null, null] the new id goes to index 1.
            for (int i = 0; i < _chosenMaterialId.Length;++i)
            {
                if (string.IsNullOrEmpty(_chosenMaterialId[i]))
                {
                    open = i;
                    break;
                }
            }

            if (open >= 0)
            {
               _chosenMaterialId[open] = id;

                // Play sound
                if(!string.IsNullOrEmpty(PlaceSound))
                {
                    ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.PlaySFX, "requestId", PlaceSound);
                }
            }
        }
        
        // The refresh comes before the preview request because the preview reads _mode, which the
        // refresh may have just changed.
        RefreshMaterialSelection();

        // Update the preview
        RequestPreviewInfoUpdate(false, false);
	}
	/// <summary>
	/// Empties the given slot if it holds an id, then refreshes and asks for a new preview; unlike
	/// list clicks, this works in either mode.
	/// </summary>
	public void OnClickSelectedMaterialUnit( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
        if (_state != State.Idle)
            return;

        // Which unit was clicked?
		int slot = (int)args["Slot"];

        // "Slot" must be a boxed int from 0 to NbrMaterialSlots - 1; other values throw on the
        // cast or the array index.
        if (!string.IsNullOrEmpty(_chosenMaterialId[slot]))
        {
            _chosenMaterialId[slot] = null;

            // Play sound
            if(!string.IsNullOrEmpty(RemoveSound))
            {
                ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.PlaySFX, "requestId", RemoveSound);
            }
        }

        RefreshMaterialSelection();

        // Update the preview
        RequestPreviewInfoUpdate(false, false);
	}
	// ***************************************************************
	// Public Interface Functions
	// ***************************************************************
    public void OnClickTrainOrPromoteButton()
    {
        // Abort if it's busy
        if (_state != State.Idle)
            return;

        // Either runs the train or promote request at once, or queues a popup whose first button
        // runs it.
        OnClickCheckForWarningMessages();
    }
    /// <summary>
    /// Sends a training request with the non-empty slot ids in slot order; with no materials
    /// nothing is sent and the state stays Idle.
    /// </summary>
    private void OnClickTrain()
    {
        List<string> materials = new List<string>();

        for (int i = 0; i < _chosenMaterialId.Length; ++i)
        {
            if (!string.IsNullOrEmpty(_chosenMaterialId[i]))
            {
                materials.Add(_chosenMaterialId[i]);
            }
        }

        if (materials.Count > 0)
        {
            // Update the stars
            PlayerData_Entity playerData = GameData.Player.GetEntityData(_entityId);
            if (playerData != null)
            {
                EntityData lookupData = GameData.Content.GetData<EntityData>(playerData.Key);
                if (lookupData != null)
                {
                    int oldGrade = playerData.Grade;
                    int oldSubgrade = playerData.Subgrade;

                    // Leave the stars alone for now and let them upgrade with the animation of the train button
                    // actually returning.
                    UpdateStars(oldGrade, oldGrade, oldSubgrade, oldSubgrade, false);
                }
            }

            Prilalio.Networking.Gamesparks.Events.EntityConversion.RaisePowerupEvent(_entityId, materials.ToArray());

            // set the state so we aren't checking any updates while we wait for 
            // the response to come back
            _state = State.WaitingForResponse;

            // Show network overlay
            ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.ShowNetworkActivityOverlay);

            // clear the selection
            ClearSelectedMaterials();

        }
    }
    /// <summary>
    /// Eligibility is checked again at call time, which also covers a later call from the popup's
    /// button; if the unit does not qualify, nothing is sent and the state stays Idle.
    /// </summary>
    private void OnClickPromote()
    {
        bool eligibleForEvolution = false;
        int evolutionCost = 0;
        CheckEvolutionRequirements(out eligibleForEvolution, out evolutionCost);

        if (eligibleForEvolution)
        {
            // Update the stars
            PlayerData_Entity playerData = GameData.Player.GetEntityData(_entityId);
            if (playerData != null)
            {
                EntityData lookupData = GameData.Content.GetData<EntityData>(playerData.Key);
                if (lookupData != null)
                {
                    int oldGrade = playerData.Grade;
                    // Example: grade 3 to 4 shows four stars at subgrade 0, with the fourth Empty
                    // and flagged; grade 5 to 6 keeps subgrade 5, so stars 0 to 4 are gold and
                    // star 5 is Empty.
                    int newGrade = playerData.Grade + 1;
                    int newSubgrade = 0;

                    // If this is the grade 5 -> 6 evolution, we load the subgrade
                    if(newGrade == 6)
                    {
                        newSubgrade = playerData.Subgrade;
                    }

                    UpdateStars(newGrade, oldGrade, newSubgrade, newSubgrade, false);
                }
            }

            Prilalio.Networking.Gamesparks.Events.EntityConversion.RaiseEvolutionEvent(_entityId);

            // set the state so we aren't checking any updates while we wait for 
            // the response to come back
            _state = State.WaitingForResponse;

            // Show network overlay
            ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.ShowNetworkActivityOverlay);
        }
    }
    // ***************************************************************
    // Callbacks
    // ***************************************************************
    private void OnUpdateEntityId(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // The id is taken even while hidden; the rebuild below runs only while showing.
        _entityId = GameData.Player.CurrentUnit;

        if (!_showing)
        {
            return;
        }

        PopulateMaterialList();
        ClearSelectedMaterials();
        PopulateUnitPreview();

        RequestPreviewInfoUpdate(false, false);
    }
    /// <summary>
    /// Runs when the training request finishes. On failure it shows the network error, but in both
    /// cases it rebuilds the list, because units used as material may be gone. It then re-sends the
    /// preview with both XP and star animation, and clicks are accepted again only at the end.
    /// </summary>
    public void OnPowerUp_Complete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Hide the network overlay
        ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.HideNetworkActivityOverlay);

        // Check if there was an error
        bool success = (bool)args["success"];

        if (!success)
        {
            SummonScreen.ShowNetworkErrorMessage();
        }

        // Populate the material list again, since a slot may have been consumed
        PopulateMaterialList();
        // In Train mode, with the selection already cleared by OnClickTrain, the preview that
        // follows has no materials, so it reports the stored grade and subgrade with zero XP.
        RefreshMaterialSelection();

        // Update the preview, Show the animations
        RequestPreviewInfoUpdate(true, true);

        // reset the state to indicate we have a response
        _state = State.Idle;
    }
    /// <summary>
    /// Same flow as OnPowerUp_Complete, except that only the stars are asked to animate.
    /// </summary>
    public void OnEvolve_Complete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Hide the network overlay
        ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.HideNetworkActivityOverlay);

        // Check if there was an error
        bool success = (bool)args["success"];

        if (!success)
        {
            SummonScreen.ShowNetworkErrorMessage();
        }

        // Populate the material list again, since a slot may have been consumed
        PopulateMaterialList();
        RefreshMaterialSelection();

        // Update the preview, show stars animate
        RequestPreviewInfoUpdate(false, true);

        // reset the state to indicate we have a response
        _state = State.Idle;
    }

    // ***************************************************************
    // PowerUp Preview Logic
    // ***************************************************************
    // ---------------------------------------------------------------
    // Name :
    // Desc : Used to sent a request for a preview info update
    // ---------------------------------------------------------------
    private void RequestPreviewInfoUpdate(bool animate, bool animateStars)
    {
    	// Computes the predicted result and broadcasts it instead of drawing it directly. In Train
    	// mode, XP is summed over materials found in player data, and each material of the trained
    	// unit's grade adds one subgrade, capped at the grade. Promote predicts grade + 1, capped
    	// at 6. Without player data for the trained unit, grade, subgrade and XP all go out as 0.
    	if (!_showing)
    	{
    		return;
    	}
    	int gainedXp = 0;
     
        // Calculate how much xp we'll gain
        int newSubGrade = 0;
        int newGrade = 0;
        PlayerData_Entity trainData = GameData.Player.GetEntityData(_entityId);
        if(trainData != null)
        {
	        if (_mode == UpgradeMode.Train)
	        {
	        	newGrade = trainData.Grade;
		        newSubGrade = trainData.Subgrade;

                List<string> materials = new List<string>();

		        for (int i = 0; i < _chosenMaterialId.Length; ++i)
		        {
		            if (!string.IsNullOrEmpty(_chosenMaterialId[i]))
		            {
		                materials.Add(_chosenMaterialId[i]);
		            }
		        }

	            foreach (string id in materials)
	            {
	                PlayerData_Entity d = GameData.Player.GetEntityData(id);

	                if (d != null)
	                {
	                    // Add xp
	                    gainedXp += ProgressionHelpers.GetXPFromEntityConversion( d.Grade, d.Level, d.Xp );

	                    // If the grade matches, increase the subgrade
	                    if (d.Grade == trainData.Grade)
	                    {
	                        // Example: grade 3 and subgrade 1 with two grade-3 materials gives
	                        // min(2, 3) = 2, then min(3, 3) = 3; a third would stay at 3.
	                        newSubGrade = Mathf.Min(newSubGrade + 1, newGrade);
	                    }
	                }
	            }
	        }
	        else if (_mode == UpgradeMode.Promote)
	        {
	        	// There is no XP gain for a promotion
	        	gainedXp = 0;

	        	// There is no subgrade gains for a promotion
	        	newSubGrade = 0;

	        	// Get the new grade (Capped at 6)
	        	newGrade = Mathf.Min(trainData.Grade + 1, 6);
	        	// The subgrade sent for a promotion equals the new grade and replaces the 0 set
	        	// above; for example, grade 4 previews grade 5 with subgrade 5.
	        	newSubGrade = newGrade;
	        }
        }
        
        // create the event args
        Dictionary<string, object> eventArgs = new Dictionary<string, object>();
        eventArgs.Add(EntityIdString, _entityId);
        eventArgs.Add(GainedXpString, gainedXp);
        eventArgs.Add(NewGradeString, newGrade);
        eventArgs.Add(NewSubGradeString, newSubGrade);
        eventArgs.Add(AnimateString, animate);
        eventArgs.Add(AnimateStarsString, animateStars);

        // send the PowerUpScreenPreviewInfo event
        ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.PowerUpScreenPreviewInfo, eventArgs);
    }
    /// <summary>
    /// Handles every preview broadcast, this screen's own included, by reading only the grade,
    /// subgrade and star-animation flag. The casts throw if those keys are missing or hold other
    /// types. It then refreshes the selection controls again.
    /// </summary>
    public void OnPreviewInfoChanged(ImmediateEventManager.ImmediateEventType type, Dictionary<string, object> args)
    {
    	int newGrade = (int)args[NewGradeString];
        int newSubGrade = (int)args[NewSubGradeString];
        bool animateStars = (bool)args[AnimateStarsString];

        UpdatePreviewInfo(newGrade, newSubGrade, animateStars);
        RefreshMaterialSelection();
    }
    // ---------------------------------------------------------------
    // Name : UpdatePreviewInfo
    // Desc : 
    // ---------------------------------------------------------------
    private void UpdatePreviewInfo(int newGrade, int newSubGrade, bool animate)
    {
        // Keeps the predicted values and redraws the stars against the unit's stored grade and
        // subgrade so changed stars can be flagged; it stops if the player data or the content
        // data for the unit is missing.
        _newGrade = newGrade;
        _newSubGrade = newSubGrade;

    	// Update the stars
    	PlayerData_Entity entity = GameData.Player.GetEntityData(_entityId);
        if (entity == null)
            return;

    	EntityData lookupData = GameData.Content.GetData<EntityData>(entity.Key);
    	if (lookupData == null)
    		return;
    	
    	int oldGrade = entity.Grade;
    	int oldSubgrade = entity.Subgrade;

        UpdateStars(newGrade, oldGrade, newSubGrade, oldSubgrade, animate);
    }
    /// <summary>
    /// Stars at or above the target grade are hidden. The rest are gold below the target subgrade
    /// and silver otherwise, but any star at or above the old grade becomes Empty and is flagged as
    /// changed, and so is a gold star at or above the old subgrade. Example: grade 3, old grade 3,
    /// subgrade 2, old subgrade 1 gives gold, gold (flagged), silver, then three hidden stars.
    /// </summary>
    void UpdateStars(int grade, int oldGrade, int subGrade, int oldSubgrade, bool animate)
    {
        for (int i=0; i < MaxNbrStars; ++i)
        {
            PowerUpStar star = _stars[i];
            
        	if(star != null)
        	{
        		PowerUpStar.State state = PowerUpStar.State.Silver;
		    	
		    	// Check for min
		        if(i >= grade)
		        {
		        	star.SetState(PowerUpStar.State.None, false, false);
		        	star.gameObject.SetActive(false);
		        }
		    	// Fill in stars
		    	else
		    	{
		    		star.gameObject.SetActive(true);

					if(i < subGrade)
		        	{
                        state = PowerUpStar.State.Gold;
		        	}
                // Animate/load level up stars
                bool silverChange = false;
                if ((i + 1 > oldGrade) )
                {
                        state = PowerUpStar.State.Empty;
                        silverChange = true;
                }

                if((i < subGrade) && (i + 1 > oldSubgrade))
                {
                    silverChange = true;
                }
		        
				star.SetState(state, silverChange, animate);
		    	}
        	}
        }
    }
    /// <summary>
    /// Eligible only when the unit is at its grade's max level, below grade 6, and has a subgrade
    /// equal to its grade. The cost comes from GetEvolutionCost for that grade; it stays 0
    /// otherwise, and both outputs stay at their defaults when player or content data is missing.
    /// </summary>
    private void CheckEvolutionRequirements(out bool eligable, out int cost)
    {
        eligable = false;
        cost = 0;

        // Get grade
        int grade = 0;
        PlayerData_Entity entity = GameData.Player.GetEntityData(_entityId);
        if (entity != null)
        {
            EntityData lookupData = GameData.Content.GetData<EntityData>(entity.Key);
            if (lookupData != null)
            {
                // If it's max level and it's not level 6 and it's max subgrade, that's a candidate for evolution
                int maxLevel = ProgressionHelpers.GetMaxLevel(entity.Grade);
                // Example: a grade-4 unit at max level needs subgrade 4; at subgrade 3 the screen
                // stays in Train mode.
                if ((entity.Level == maxLevel) && (entity.Grade < 6) && (entity.Subgrade == entity.Grade))
                {
                    eligable = true;
                    grade = entity.Grade;
                }
            }
        }

        // Figure out the cost if we're qualified for evolution
        if (eligable)
        {
            cost = ProgressionHelpers.GetEvolutionCost(grade);
        }
    }
    /// <summary>
    /// The cost is the sum of GetPowerUpCost(trained grade, material grade) over filled slots whose
    /// ids still have player data, and eligibility means at least one such material. A grade of 0
    /// or less, or missing data, returns not eligible with cost 0.
    /// </summary>
    private void CheckPowerupRequirements(out bool eligable, out int cost)
    {
        eligable = false;
        cost = 0;

        // Figure out the player's grade's cost
        int grade = 0;

        PlayerData_Entity entity = GameData.Player.GetEntityData(_entityId);
        if (entity != null)
        {
            EntityData lookupData = GameData.Content.GetData<EntityData>(entity.Key);
            if (lookupData != null)
            {
                grade = entity.Grade;
            }
        }

        if(grade <= 0)
            return;

        // Add up all the materials to calculate the cost
        foreach(string id in _chosenMaterialId)
        {
            if(!string.IsNullOrEmpty(id))
            {
                PlayerData_Entity fodderData = GameData.Player.GetEntityData(id);

                if(fodderData != null)
                {
                    cost += ProgressionHelpers.GetPowerUpCost(grade, fodderData.Grade);
                    eligable = true;
                }
            }
        }
    }
    private void SetPromoteHighlightVisibility(bool visibility)
    {
        if(PromoteButtonHighlightObjects != null)
        {
            for(int i=0; i < PromoteButtonHighlightObjects.Length;++i)
            {
                if (PromoteButtonHighlightObjects[i] != null)
                {
                    PromoteButtonHighlightObjects[i].SetActive(visibility);
                }
            }
        }
    }

	// ***************************************************************
	// Private Functions
	// ***************************************************************
	private bool IsSelected(string id)
	{
		// Compares against the trained unit's id; a null argument gives false.
		return _entityId.Equals(id);
	}
    /// <summary>
    /// True only for grade 6 or above at exactly the max level from GetMaxLevel; unknown ids give
    /// false.
    /// </summary>
    private bool IsMaxGradeAndMaxLevel(string id)
    {
        // Get the player entity
        bool isMax = false;

        PlayerData_Entity entity = GameData.Player.GetEntityData(id);
        if (entity != null)
        {
           if(entity.Grade >= 6)
           {
                int maxLevel = ProgressionHelpers.GetMaxLevel(entity.Grade);
                if (entity.Level == maxLevel)
                {
                    isMax = true;
                }
           
           }
        }

        return isMax;
    }
    private bool IsMaterial(string id)
    {
        for (int i = 0; i < _chosenMaterialId.Length;++i)
        {
            // Open slots are skipped by the null check; a null or absent id returns false.
            if (_chosenMaterialId[i] != null && _chosenMaterialId[i].Equals(id))
            {
                return true;
            }
        }
        return false;
    }
	private void PopulateUnitPreview()
	{
		// Loads the name, backdrop and visualization for the trained unit, but only when they
		// differ from what is loaded. The fade image goes up first. The backdrop callback,
		// whatever success value it gets, creates the visualization, starts FadeIn and sends the
		// faction flag. _loadedEntityId is set right after the load call, so a repeat call does
		// not start a second load even if the callback has not run yet.
		PlayerData_Entity id = GameData.Player.GetEntityData(_entityId);
		if (id != null)
		{
			EntityData entityData = GameData.Content.GetData<EntityData>(id.Key);

            if (entityData != null && !_loadedEntityId.Equals(_entityId))
			{
				ClearSelectedUnit();

                // Set the tank's name
				string name = entityData.Name;
				if (TankNameText != null)
				{
					TankNameText.text = name;
                }

				// Enable and fully alpha the fade in image (and hide the preview)
				if(FadeInImageCanvasGroup != null)
				{
					FadeInImageCanvasGroup.gameObject.SetActive(true);
					FadeInImageCanvasGroup.alpha = 1.0f;
				}

                _loadedBackdropUid = BackdropManager.Instance.LoadBackdrop("PowerUpBackdrop", 
                                                                           delegate(bool success)
                                                                           {
                                                            				    // Instantiate the visualization
                                                            				    if (TankVisualization != null)
                                                            				    {
	                                                                				PowerUpEntityVisualization visualization = GameObject.Instantiate(  TankVisualization, 
	                                                                                                            						                    Vector3.zero, 
	                                                                                                            						                    Quaternion.identity);
	                                                                				if (visualization != null)
	                                                                				{
	                                                                    				// Tracked so ClearSelectedUnit can destroy it.
	                                                                    				_instances.Add(visualization.gameObject);
	                                                                    				
	                                                                    				visualization.SetEntity(entityData.Key, EnumHelpers.GetElementFromString(entityData.ElementKey));
                                                                				}
                                                            				    }
			                                                    				// Start the fade-in
			                                                    				StartCoroutine("FadeIn");

                                                                                // Set the background flag
                                                                                SetBackgroundFlag();
					                                            
					                                            	});

				_loadedEntityId = _entityId;
			}
		}
	}
	// ---------------------------------------------------------------
	// Name : ClearSelectedUnit
	// Desc : 
	// ---------------------------------------------------------------
	private void ClearSelectedUnit()
	{
		// Tears down what PopulateUnitPreview built: visualizations, the name text and the
		// backdrop. _loadedBackdropUid keeps its old value afterwards.
		foreach (GameObject instance in _instances)
		{
			GameObject.Destroy(instance);
		}
		_instances.Clear();

		// Clear out the name
		if (TankNameText != null)
		{
			TankNameText.text = "???";
		}

        BackdropManager.Instance.UnloadBackdrop(_loadedBackdropUid, null);
        _loadedEntityId = string.Empty;
	}
	// ---------------------------------------------------------------
	// Name : SetBackgroundFlag
	// Desc : 
	// ---------------------------------------------------------------
	private void SetBackgroundFlag()
	{

		// Queues the unit's faction under "faction"; nothing is sent if the player or content data
		// is missing.
		PlayerData_Entity id = GameData.Player.GetEntityData(_entityId);
        EntityData entityData = null;
		if (id != null)
		{
			entityData = GameData.Content.GetData<EntityData>(id.Key);

			if(entityData != null)
			{
                Dictionary<string, object> args = new Dictionary<string, object>();
                args["faction"] = entityData.Faction;
				QueuedEventManager.QueueEvent( QueuedEventManager.QueuedEventType.CollectionScreenSetBackgroundFlag, args );
			}
		}
	}

    // ---------------------------------------------------------------
    // Name : FadeIn
    // Desc : 
    // ---------------------------------------------------------------
    IEnumerator FadeIn()
    {
        // Alpha falls linearly from 1 to 0; for example, with FadeInTime 0.5 it is 0.5 after 0.25
        // seconds, and Clamp01 keeps an overshooting last frame at 0. If FadeInTime is 0 or less,
        // the loop is skipped and the image is hidden at once.
        float time = 0;
        while(time < FadeInTime)
        {
            time += Time.deltaTime;

            if(FadeInImageCanvasGroup != null)
            {
                float fadeValue = 1.0f - (time / FadeInTime);
                FadeInImageCanvasGroup.alpha = Mathf.Clamp01(fadeValue);
            }

            yield return new WaitForEndOfFrame();
        }

        if(FadeInImageCanvasGroup != null)
        {
            FadeInImageCanvasGroup.alpha = 0;
            FadeInImageCanvasGroup.gameObject.SetActive(false);
        }
    }
    void OnClickCheckForWarningMessages()
    {
        // Find out if we need to display a warning message
        WarningMessageReason resolvedReason = GetWarningMessageReason();

        // With no warning, the current mode's action runs directly. Otherwise a standard popup is
        // queued with the reason's message, a first button whose callback is that same action, and
        // a second button with no callback, so the action runs only through the first button.
        if(resolvedReason == WarningMessageReason.None)
        {
            if(_mode == UpgradeMode.Promote)
            {
                OnClickPromote();
            }
            else if(_mode == UpgradeMode.Train)
            {
                OnClickTrain();
            }
        }
        else
        {
            bool showHeader = false;
            bool showClose = false;
            int headerUid = -1;
            // Only non-None reasons reach this branch, so the None entry of the table is never
            // read.
            int messageUid = WarningMessageTextUid[(int)resolvedReason];

            List<PopupStandard.ButtonDesc> buttonDescs = new List<PopupStandard.ButtonDesc>();

            PopupStandard.ButtonDesc buttonDesc = new PopupStandard.ButtonDesc();

            if(_mode == UpgradeMode.Promote)
            {
                buttonDesc.Callback = OnClickPromote;
            }
            else if(_mode == UpgradeMode.Train)
            {
                buttonDesc.Callback = OnClickTrain;
            }

            buttonDesc.ButtonLabelStringUid = 83;
            buttonDescs.Add(buttonDesc);

            PopupStandard.ButtonDesc Closebuttondesc = new PopupStandard.ButtonDesc();
            Closebuttondesc.Callback = null;
            Closebuttondesc.ButtonLabelStringUid = 84;
            buttonDescs.Add(Closebuttondesc);

            Dictionary<string, object> eventArgs = new Dictionary<string,object>();
            eventArgs.Add("ShowHeader", showHeader);
            eventArgs.Add("HeaderUid", headerUid);
            eventArgs.Add("TextUid", messageUid);
            eventArgs.Add("Buttons", buttonDescs);
            eventArgs.Add("ShowCloseButton", showClose);
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowStandardPopup, eventArgs);
        }
    }
    /// <summary>
    /// Checks the filled slots against the trained unit and returns one reason by fixed priority.
    /// The order is the max-level reason, a higher-grade material, a material of grade 4 or above
    /// with a different grade, a material with subgrade above 0, and finally too many same-grade
    /// materials. Earlier reasons hide later ones, so only one message ever shows. Without player
    /// data for the trained unit it returns None.
    /// </summary>
    WarningMessageReason GetWarningMessageReason()
    {
        // Figure out where the candidates are eligible to occur
        PlayerData_Entity trainData = GameData.Player.GetEntityData(_entityId);

        List<string> materials = new List<string>();

        for (int i = 0; i < _chosenMaterialId.Length; ++i)
        {
            if (!string.IsNullOrEmpty(_chosenMaterialId[i]))
            {
                materials.Add(_chosenMaterialId[i]);
            }
        }

        EntityData trainEntityData = null;

        if(trainData != null)
        {
            trainEntityData = GameData.Content.GetData<EntityData>(trainData.Key);
        }

        bool materialHigherThanTrained = false;
        bool higherThanFourPlusGrade = false;
        int matchedGrades = 0;
        bool fullyUpgraded = false;
        bool consumesWithSubgrade = false;
        bool providesMaxLevelMaterial = false;

        if(trainData != null)
        {
            // This is the max level for the trained unit's grade, not the material's.
            int maxLevel = ProgressionHelpers.GetMaxLevel(trainData.Grade);

            foreach (string materialId in materials)
            {
                PlayerData_Entity materialData = GameData.Player.GetEntityData(materialId);

                if(materialData != null)
                {
                    // Figure out if the material candidate is 4 star or above
                    if(materialData.Grade >= 4 && materialData.Grade != trainData.Grade)
                    {
                        higherThanFourPlusGrade = true;
                    }

                    if(materialData.Grade > trainData.Grade)
                    {
                        materialHigherThanTrained = true;
                    }

                    if(materialData.Grade == trainData.Grade )
                    {
                        matchedGrades++;
                    }

                    if(materialData.Subgrade > 0)
                    {
                        consumesWithSubgrade = true;
                    }

                    // This tests the trained unit rather than the material: it is at its grade's
                    // max level and the material's grade differs.
                    if(trainData.Level == maxLevel && materialData.Grade != trainData.Grade)
                    {
                        providesMaxLevelMaterial = true;
                    }
                }
            }

            // Check if the matched grades exceed the remaining subgrades of the trained entity
            if (matchedGrades > (trainData.Grade - trainData.Subgrade))
            {
                // Example: grade 3 at subgrade 2 has one subgrade left, so two grade-3 materials
                // (2 > 1) raise this warning while one does not.
                fullyUpgraded = true;
            }
        }

        if(providesMaxLevelMaterial)
        {
            return WarningMessageReason.MaxLeveTankProvidedlMaterialWillNotGrandXPOrGoldStar;
        }
        else if(materialHigherThanTrained)
        {
            return WarningMessageReason.HigherGradeThanTrainedTank;
        }
        else if(higherThanFourPlusGrade)
        {
            return WarningMessageReason.FourPlusGradeForXpOnly;
        }
        else if(consumesWithSubgrade)
        {
            return WarningMessageReason.ConsumeTankWithSubgradeHigherThanZero;
        }
        else if(fullyUpgraded)
        {
            return WarningMessageReason.SameGradeForFullyUpgradedTank;
        }
        

        return WarningMessageReason.None;
    }
}
