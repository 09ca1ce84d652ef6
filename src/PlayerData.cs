/*
 * Holds the player's in-memory game state: account, resources, entities, scrolls, and campaign,
 * world, level and tutorial progress, each kept in a dictionary keyed by string, plus the current
 * selection and the last battle setup. The constructor subscribes handlers to queued
 * server-completion events. Each handler checks the "success" flag and passes the response's
 * "data" JSONObject to PlayerDataParser.Parse. Some handlers first raise resource-cost telemetry,
 * so the totals it reports are read before Parse runs. Energy and affordability are computed from
 * a time sync point, so SynchronizeServerTime must be called before GetCurrentEnergy or CanAfford
 * on a regenerating resource gives meaningful results.
 */
using Prilalio.Events;
using Prilalio.Helpers;
using Prilalio.Json;
using System.Collections.Generic;
using UnityEngine;

public class PlayerData
{
    /// <summary>
    /// Global playerData class.  This holds the game state of the player's progress simulation.
    /// </summary>
    public PlayerData()
    {
        // Subscribing in the constructor means an instance starts receiving these completions as
        // soon as it exists; the finalizer removes the same event and handler pairs.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleResult_Complete, OnBattleResultComplete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleInit_Complete, OnBattleInitComplete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleDeploy_Complete, OnBattleDeployComplete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.OpenScroll_Completed, OnOpenScrollComplete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Powerup_Completed, OnPowerupComplete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Evolve_Completed, OnEvolveCompleted);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ProgressTutorial_Completed, OnProgressTutorialComplete);

        // All cheat completions share one handler, because each only needs its returned data
        // applied or its error logged.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_AddScrolls_Completed, OnCheatComplete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_MaxLevelAllCharacters_Completed, OnCheatComplete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_UnlockAllLevels_Completed, OnCheatComplete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_RefillEnergy_Completed, OnCheatComplete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_AddTank_Completed, OnCheatComplete);
    }

    private string[] _lastLevelSetup = null;

    /// <summary>
    /// The loaded flag is set by the UITestFlags setter even when null is assigned, so it records
    /// that flags were delivered, not that any exist.
    /// </summary>
    private string[] _uiTestFlags = null;
    private bool _uiTestFlagsLoaded = false;

    public bool UItestFlagsLoaded { get { return _uiTestFlagsLoaded; } }

    private string[] _currentLevelUnits = null;
    private string _currentUnit = string.Empty;

    //need this mapping to search for the proper key from our keys.
    //gets set when we request the AB urls
    //(maps from bundle name (web string) : variant)
    public Dictionary<string, string> AssetBundleVariants = new Dictionary<string, string>();

    /// <summary>
    /// The first variant recorded for a bundle wins; later calls with the same bundle name are
    /// ignored rather than overwriting it.
    /// </summary>
    public void AddAssetBundleVariant(string bundle, string variant)
    {
        if (!AssetBundleVariants.ContainsKey(bundle))
        {
            AssetBundleVariants.Add(bundle, variant);
        }
    }

    /// <summary>
    /// When no variant was recorded, the bundle name itself is returned, e.g. an unmapped "ui"
    /// yields "ui", so callers can use the result as a key either way.
    /// </summary>
    public string GetAssetBundleVariant(string bundleName)
    {
        if (AssetBundleVariants.ContainsKey(bundleName))
        {
            return AssetBundleVariants[bundleName];
        }

        return (bundleName);
    }

    public string[] UITestFlags
    {
        get { return _uiTestFlags; }
        // Any assignment, null included, marks the flags loaded and queues UITestFlagsLoaded so
        // listeners waiting for the flags can proceed.
        set { _uiTestFlags = value; _uiTestFlagsLoaded = true; QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.UITestFlagsLoaded); }
    }

    /// <summary>
    /// Matching uses string ==, so it is exact and case-sensitive; a null or empty flag array gives
    /// false.
    /// </summary>
    public bool IsUITestFlagSet(string flag)
    {
        if (_uiTestFlags != null && _uiTestFlags.Length > 0)
        {
            foreach (string checkFlag in _uiTestFlags)
            {
                if (checkFlag == flag)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private PlayerData_LocalizationOverrides _localizationOverrides = new PlayerData_LocalizationOverrides();

    public PlayerData_LocalizationOverrides LocalizationOverrides
    {
        get { return _localizationOverrides; }
        set { _localizationOverrides = value; }
    }

    private List<LevelProgressDeploymentData> _lastLevelDeployments = new List<LevelProgressDeploymentData>();

    public List<LevelProgressDeploymentData> LastLevelDeployments
    {
        get { return _lastLevelDeployments; }
        set { _lastLevelDeployments = value; }
    }

    /// <summary>
    /// Returns the first deployment whose index equals slot, or null when none matches or the list
    /// has been set to null.
    /// </summary>
    public LevelProgressDeploymentData GetLastDeploymentForEntity(int slot)
    {
        if (_lastLevelDeployments != null)
        {
            foreach (LevelProgressDeploymentData deployment in _lastLevelDeployments)
            {
                if (deployment.index == slot)
                {
                    return deployment;
                }
            }
        }

        return null;
    }

    public string[] LastLevelSetup
    {
        get { return _lastLevelSetup; }
        set { _lastLevelSetup = value; }
    }

    /// <summary>
    /// Each flag's bit position equals the matching DataType value, e.g. Tutorial is 1 &lt;&lt; 8 =
    /// 256 and DataType.Tutorial is 8. EntityConversion (7) has no flag, so bit 7 stays clear.
    /// Flags combine by OR, e.g. Entity | Resource = 2 | 32 = 34.
    /// </summary>
    [System.Flags]
    [System.Serializable]
    public enum DataTypeFlag
    {
        Account             = (1 << 0),
        Entity              = (1 << 1),
        ProgressLevel       = (1 << 2),
        ProgressWorld       = (1 << 3),
        ProgressCampaign    = (1 << 4),
        Resource            = (1 << 5),
        Scroll              = (1 << 6),
        Tutorial            = (1 << 8),
        Energy              = (1 << 9)
    }

    private enum DataType
    {
        Account             = 0,
        Entity              = 1,
        ProgressLevel       = 2,
        ProgressWorld       = 3,
        ProgressCampaign    = 4,
        Resource            = 5,
        Scroll              = 6,
        EntityConversion    = 7,
        Tutorial            = 8,
        Energy              = 9
    }

    private PlayerData_Account                              _account            = new PlayerData_Account();
    private Dictionary<string, PlayerData_Resource>         _resources          = new Dictionary<string, PlayerData_Resource>();
    private Dictionary<string, PlayerData_WorldProgress>    _worldProgress      = new Dictionary<string, PlayerData_WorldProgress>();
    private Dictionary<string, PlayerData_CampaignProgress> _campProgress       = new Dictionary<string, PlayerData_CampaignProgress>();
    private Dictionary<string, PlayerData_LevelProgress>    _levelProgress      = new Dictionary<string, PlayerData_LevelProgress>();
    private Dictionary<string, PlayerData_Entity>           _entities           = new Dictionary<string, PlayerData_Entity>();
    private Dictionary<string, PlayerData_TutorialProgress> _tutorialProgress   = new Dictionary<string, PlayerData_TutorialProgress>();
    /// <summary>
    /// Mirrors the values of _entities in insertion order. AddEntity and RemoveEntity update both
    /// collections together, so GetAllEntityData can hand out a list without walking the
    /// dictionary.
    /// </summary>
    private List<PlayerData_Entity>                         _entityList         = new List<PlayerData_Entity>();
    
    private string                      _currentCampaign    = string.Empty;
    private string                      _currentWorld       = string.Empty;
    private string                      _currentLevel       = string.Empty;

    private PlayerData_LevelProgress _currentLevelProgress = new PlayerData_LevelProgress();
    private Dictionary<string, PlayerData_Scroll> _scrolls = new Dictionary<string, PlayerData_Scroll>();

    public PlayerData_LevelProgress CurrentLevelProgress
    {
        get { return _currentLevelProgress; }
        set { _currentLevelProgress = value; }
    }

    public string CurrentCampaign
    {
        get { return _currentCampaign; }


        set { _currentCampaign = value; }
    }

    public string CurrentWorld
    {
        get { return _currentWorld; }

        set { _currentWorld = value; }
    }

    public string CurrentLevel
    {
        get { return _currentLevel; }

        set { _currentLevel = value; }
    }

    public string[] CurrentLevelUnits
    {
        get { return _currentLevelUnits; }

        set { _currentLevelUnits = value; }
    }

    public string CurrentUnit
    {
        get { return _currentUnit; }

        set { _currentUnit = value; }
    }

    ~PlayerData()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleResult_Complete, OnBattleResultComplete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleInit_Complete, OnBattleInitComplete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleDeploy_Complete, OnBattleDeployComplete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.OpenScroll_Completed, OnOpenScrollComplete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Powerup_Completed, OnPowerupComplete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Evolve_Completed, OnEvolveCompleted);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ProgressTutorial_Completed, OnProgressTutorialComplete);

        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_AddScrolls_Completed, OnCheatComplete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_MaxLevelAllCharacters_Completed, OnCheatComplete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_UnlockAllLevels_Completed, OnCheatComplete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_RefillEnergy_Completed, OnCheatComplete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_AddTank_Completed, OnCheatComplete);
    }

    public PlayerData_Account GetAccountData()
    {
        return _account;
    }

    /// <summary>
    /// The flags travel under the "dirtyFlags" argument so listeners can tell which categories
    /// changed; pass a combination to report several at once.
    /// </summary>
    public void PlayerDataChanged(DataTypeFlag flags)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PlayerDataChanged, "dirtyFlags", flags);
    }

    /// <summary>
    /// Reads the "key" of the response's "eater" object for use as the telemetry source id; returns
    /// an empty string when either field is absent.
    /// </summary>
    private static string GetEntityKeyForResourceCost(JSONObject json)
    {
        string entityKey = string.Empty;

        if (json.HasField("eater"))
        {
            JSONObject eaterResponse = json.GetField("eater");
            if (eaterResponse.HasField("key"))
            {
                entityKey = eaterResponse.GetField("key").str;
            }
        }

        return entityKey;
    }

    /// <summary>
    /// Every handler reads args["success"] and args["message"] with direct casts, so an event
    /// raised without those keys throws KeyNotFoundException, and one with other value types throws
    /// InvalidCastException. On success, telemetry is raised before Parse, so the resource totals
    /// it reports are taken from player data as it stood before this response was applied. Failures
    /// are ignored here.
    /// </summary>
    private void OnEvolveCompleted(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        bool success = (bool)args["success"];
        string message = (string)args["message"];

        if (success)
        {
            JSONObject data = (JSONObject)args["data"];

            ResponseDataHelpers.RaiseResourceCostTelementryEvent(data, "evolve_cost", GetEntityKeyForResourceCost(data));

            PlayerDataParser.Parse(data);
        }
    }

    /// <summary>
    /// Follows the same sequence as the evolve handler, tagging the telemetry "powerup_cost" with
    /// the eater entity key.
    /// </summary>
    private void OnPowerupComplete(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        bool success = (bool)args["success"];
        string message = (string)args["message"];

        if (success)
        {
            JSONObject data = (JSONObject)args["data"];

            ResponseDataHelpers.RaiseResourceCostTelementryEvent(data, "powerup_cost", GetEntityKeyForResourceCost(data));

            PlayerDataParser.Parse(data);
        }
    }

    /// <summary>
    /// Raises no telemetry; it only applies the returned data on success and ignores failures.
    /// </summary>
    private void OnOpenScrollComplete(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        bool success = (bool)args["success"];
        string message = (string)args["message"];

        if (success)
        {
            JSONObject data = (JSONObject)args["data"];
            PlayerDataParser.Parse(data);
        }
    }

    private void OnProgressTutorialComplete(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        bool success = (bool)args["success"];
        string message = (string)args["message"];

        if (success)
        {
            JSONObject data = (JSONObject)args["data"];
            PlayerDataParser.Parse(data);
        }
    }

    /// <summary>
    /// Unlike the other handlers, a failure here is logged as an error carrying the server's
    /// message.
    /// </summary>
    public void OnCheatComplete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        bool success = (bool)args["success"];
        string message = (string)args["message"];

        if (success)
        {
            JSONObject data = (JSONObject)args["data"];
            PlayerDataParser.Parse(data);
        }
        else
        {
            Debug.LogError(message);
        }
    }

    /// <summary>
    /// The telemetry source id is the current level read through GameData.Player, and it is raised
    /// before Parse, like the evolve and powerup handlers.
    /// </summary>
    public void OnBattleInitComplete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        bool success = (bool)args["success"];
        string message = (string)args["message"];

        if (success)
        {
            JSONObject data = (JSONObject)args["data"];

            ResponseDataHelpers.RaiseResourceCostTelementryEvent(data, "battle_cost", GameData.Player.CurrentLevel);

            PlayerDataParser.Parse(data);
        }
    }

    public void OnBattleDeployComplete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        bool success = (bool)args["success"];
        string message = (string)args["message"];

        if (success)
        {
            JSONObject data = (JSONObject)args["data"];
            PlayerDataParser.Parse(data);
        }
    }

    /// <summary>
    /// Deploy and result completions only apply data on success; a failure leaves the stored state
    /// unchanged.
    /// </summary>
    public void OnBattleResultComplete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        bool success = (bool)args["success"];
        string message = (string)args["message"];

        if (success)
        {
            JSONObject data = (JSONObject)args["data"];
            PlayerDataParser.Parse(data);
        }
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by the caller alter this player's entity
    /// list.
    /// </summary>
    public List<PlayerData_Entity> GetAllEntityData()
    {
        return _entityList;
    }

    public Dictionary<string, PlayerData_Scroll> GetAllScrolls()
    {
        return _scrolls;
    }

    public Dictionary<string, PlayerData_TutorialProgress> GetAllTutorialProgress()
    {
        return _tutorialProgress;
    }

    /// <summary>
    /// Keeps the first progress stored for a key; a later one with the same key is ignored, unlike
    /// AddLevelProgress, which replaces.
    /// </summary>
    public void AddTutorialProgress(PlayerData_TutorialProgress progress)
    {
        if (_tutorialProgress.ContainsKey(progress.Key) == false)
        {
            _tutorialProgress.Add(progress.Key, progress);
        }
    }

    public PlayerData_TutorialProgress GetTutorialProgress(string key)
    {
        PlayerData_TutorialProgress progress = null;
        _tutorialProgress.TryGetValue(key, out progress);
        return progress;
    }

	/// <summary>
	/// For a known key the stored object is kept, and only Unlocked and LastStartedLevel are copied
	/// into it, so references already handed out stay current. In that case the passed object is
	/// not stored.
	/// </summary>
	public void AddWorldProgress(PlayerData_WorldProgress progress)
	{
		if (_worldProgress.ContainsKey (progress.Key)) 
		{
			_worldProgress [progress.Key].Unlocked = progress.Unlocked;
			_worldProgress [progress.Key].LastStartedLevel = progress.LastStartedLevel;
		} 
		else {
			_worldProgress.Add (progress.Key, progress);
		}
	}

    /// <summary>
    /// Returns null for a world with no recorded progress.
    /// </summary>
    public string GetLastStartedLevelInWorld(string chapterKey)
    {
        PlayerData_WorldProgress worldProgress;
        if (_worldProgress.TryGetValue(chapterKey, out worldProgress))
        {
            return worldProgress.LastStartedLevel;

        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Merges like AddWorldProgress: an existing entry keeps its object and takes only Unlocked and
    /// LastStartedWorld from the new one.
    /// </summary>
    public void AddCampaignProgress(PlayerData_CampaignProgress progress)
	{
		if (_campProgress.ContainsKey (progress.Key)) 
		{
			_campProgress [progress.Key].Unlocked = progress.Unlocked;
			_campProgress [progress.Key].LastStartedWorld = progress.LastStartedWorld;
		}
		else {
			_campProgress.Add (progress.Key, progress);
		}
	}

    public string GetLastStartedWorldInCampaign(string campaignKey)
    {
        PlayerData_CampaignProgress camProgress;
        if (_campProgress.TryGetValue(campaignKey, out camProgress))
        {
            return camProgress.LastStartedWorld;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Replaces the whole stored object for an existing key, so references returned earlier by
    /// GetLevelProgressData no longer reflect later updates.
    /// </summary>
    public void AddLevelProgress(PlayerData_LevelProgress progress)
	{
        if (_levelProgress.ContainsKey(progress.Key))
        {
            _levelProgress[progress.Key] = progress;
        }
        else
        {
            _levelProgress.Add(progress.Key, progress);
        }
	}

	public bool HasResource(string key)
	{
		return _resources.ContainsKey (key);
	}

	/// <summary>
	/// An unknown player resource gives false. For a resource whose content data has Regen set, the
	/// stored Amount is replaced by GetCurrentEnergy, which always reads ENERGY_PVE whatever
	/// resourceKey is. For example, a stored Amount of 5 with computed energy of 12 can afford a
	/// cost of 10.
	/// </summary>
	public bool CanAfford(string resourceKey, int amount)
	{
		bool canAfford = false;
		PlayerData_Resource resource = GetResourceData(resourceKey);

		if(resource != null)
		{
            int currentResource = resource.Amount;

            ResourceData resourceData = GameData.Content.GetData<ResourceData>(resourceKey);
            if (resourceData != null && resourceData.Regen)
            {
                currentResource = GetCurrentEnergy();
            }    
			canAfford = amount <= currentResource;
		}

		return canAfford;
	}

	/// <summary>
	/// An existing entry is replaced by the new object, and a new key is added.
	/// </summary>
	public void AddResource(string key, PlayerData_Resource resource)
	{
		if (GameData.Player.HasResource (key)) 
		{
			_resources [key] = resource;
		} 
		else {
			_resources.Add (key, resource);
		}
	}

	public PlayerData_Resource GetResourceData(string key)
	{
		PlayerData_Resource resource = null;
        _resources.TryGetValue(key, out resource);

		return resource;
	}

    /// <summary>
    /// Null or empty ids are skipped silently; an existing id has its scroll replaced.
    /// </summary>
    public void AddScroll(string id, PlayerData_Scroll scroll)
    {
        if (string.IsNullOrEmpty(id) == false)
        {
            if (_scrolls.ContainsKey(id))
            {
                _scrolls[id] = scroll;
            }
            else
            {
                _scrolls.Add(id, scroll);
            }
        }
    }
    
    public bool HasEntity(string id)
    {
        return _entities.ContainsKey(id);
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException on a duplicate id before the list is touched, so the
    /// two collections stay in step; check HasEntity first when the id may already exist.
    /// </summary>
    public void AddEntity(string id, PlayerData_Entity entity)
    {
        _entities.Add(id, entity);
        _entityList.Add(entity); //the assumption here is that player entities never inherit each other
    }

    /// <summary>
    /// The entity is looked up first so the list removal has the object to remove; unknown ids are
    /// ignored.
    /// </summary>
    public void RemoveEntity(string id)
    {
        PlayerData_Entity entity = GetEntityData(id);
        if (entity != null)
        {
            _entities.Remove(id);
            _entityList.Remove(entity);
        }
    }

    public PlayerData_Entity GetEntityData(string id)
    {
        PlayerData_Entity entity = null;
        _entities.TryGetValue(id, out entity);
        	
		return entity;
    }

    public bool HasUnlockedWorld(string key )
	{
		return _worldProgress.ContainsKey (key) && _worldProgress [key].Unlocked;
	}

	public bool HasUnlockedCampaign(string key)
	{
		return _campProgress.ContainsKey (key) && _campProgress [key].Unlocked;
	}

	public bool HasUnlockedLevel(string key)
	{
		// Relies on LevelProgressState ordering: unlocked means at least UNLOCKED. Unknown levels
		// are NONE.
		return GetLevelProgress(key) >= LevelProgressState.UNLOCKED; 
	}

	/// <summary>
	/// Checks the Won flag, not ProgressState, and gives false for levels with no record.
	/// </summary>
	public bool HasBeatenLevel(string key)
	{
		return _levelProgress.ContainsKey (key) && _levelProgress [key].Won; 
	}

    /// <summary>
    /// Returns null for an unknown key, whereas GetLevelProgress returns NONE for the same case.
    /// </summary>
    public PlayerData_LevelProgress GetLevelProgressData(string key)
    {
        if (_levelProgress.ContainsKey(key))
        {
            return _levelProgress[key];
        }
        return null;
    }

	public LevelProgressState GetLevelProgress(string key)
	{
		if (_levelProgress.ContainsKey (key))
        {
            return _levelProgress[key].ProgressState;
        }

        return LevelProgressState.NONE;
	}

    /// <summary>
    /// The sync pair: local realtime in seconds and the server timestamp in milliseconds captured
    /// at the same moment. Both stay zero until SynchronizeServerTime is called.
    /// </summary>
    private float _serverTimeSyncLocalTime;
    private long _serverTimeSyncServerTime;

    /// <summary>
    /// Call when the server time is retrieved.  Used to calculate current time from that reference time.
    /// </summary>
    public void SynchronizeServerTime()
    {
        // Must run after the account's LastLoginTimestamp holds the server's time; otherwise every
        // derived time starts from a stale or zero base.
        _serverTimeSyncLocalTime = Time.realtimeSinceStartup;
        _serverTimeSyncServerTime = GetAccountData().LastLoginTimestamp;
    }

    /// <summary>
    /// Adds the local realtime elapsed since the sync, in milliseconds, to the synced server time.
    /// Example: synced at 12.5 s with timestamp T, a call at 15.25 s returns T + 2750.
    /// realtimeSinceStartup is unaffected by Time.timeScale.
    /// </summary>
    public long GetCurrentServerTime()
    {
        float localOffset = Time.realtimeSinceStartup - _serverTimeSyncLocalTime;
        long localOffsetMilliseconds = (long)System.Math.Round(localOffset * 1000f);
        long serverTime = _serverTimeSyncServerTime + localOffsetMilliseconds;
        return serverTime;
    }

    public int GetCurrentEnergy()
    {
        int formattedMinutesUntilNextGain, formattedSecondsUntilNextGain;
        return (GetCurrentEnergy(out formattedMinutesUntilNextGain, out formattedSecondsUntilNextGain));
    }

    /// <summary>
    /// Returns 0 energy and a 0:00 countdown when either the player's ENERGY_PVE resource or its
    /// content data is missing. Timestamps and the regen frequency are treated as milliseconds.
    /// </summary>
    public int GetCurrentEnergy(out int formattedMinutesUntilNextGain, out int formattedSecondsUntilNextGain)
    {
        formattedMinutesUntilNextGain = 0;
        formattedSecondsUntilNextGain = 0;
        int currentEnergy = 0;

        PlayerData_Resource pveEnergyResource = GetResourceData("ENERGY_PVE");
        ResourceData pveEnergyData = GameData.Content.GetData<ResourceData>("ENERGY_PVE");

        if (pveEnergyResource != null && pveEnergyData != null )
        {
            int maxToRegen = pveEnergyData.BaseMaxAmount;
            int regenAmount = pveEnergyData.BaseRegenAmount;
            int regenFrequency = pveEnergyData.BaseRegenFrequency;

            long viewerCurrentTimestamp = GetCurrentServerTime();
            long lastRegenTimestamp = pveEnergyResource.LastRegen;
            long timeSinceLastRegen = viewerCurrentTimestamp - lastRegenTimestamp;

            // Example: Amount 10, regen 1 every 300000 ms and 650000 ms since the last regen give
            // count 2 and remainder 50000. Energy is then 10 + 2 * 1 = 12, capped by
            // BaseMaxAmount.
            int regenFrequencyCount = (int)(timeSinceLastRegen / regenFrequency);
            int timeOverLastRegen = (int)(timeSinceLastRegen % regenFrequency);
            currentEnergy = pveEnergyResource.Amount + regenFrequencyCount * regenAmount;
            currentEnergy = System.Math.Min(currentEnergy, maxToRegen);

            // Continuing the example: 300000 - 50000 = 250000 ms, which floors to 250 s, so 4
            // minutes and 10 seconds. The countdown is computed even when energy is already at the
            // cap.
            int timeTillRegen = regenFrequency - timeOverLastRegen;
            int timeTillRegenInSeconds = (int)System.Math.Floor(timeTillRegen / 1000.0f);            

            formattedSecondsUntilNextGain = timeTillRegenInSeconds % 60;
            formattedMinutesUntilNextGain = timeTillRegenInSeconds / 60;
        }

        return (currentEnergy);
    }

}
