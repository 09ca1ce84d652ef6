/*
 * Builds gameplay telemetry events as key/value payloads on top of TelemetryEvent. The args
 * constructor, which CurrencyChange uses, sets the event name, an empty variant and the whole
 * seconds since app start. It then copies every caller argument and marks the event as gameplay.
 * BattleResult starts from the empty constructor instead and fills only four fixed keys from named
 * args entries, so its payload has no variant or playthrough time. CurrencyTypeConversion maps
 * internal currency keys to outgoing names.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameplayTelemetryEvent : TelemetryEvent
{
    //Events
    public const string EVENT_BATTLE_RESULT = "battleResultTest";
    public const string EVENT_IN_GAME_CURRENCY_CHANGE = "in_game_currency_change";
    public const string EVENT_TUTORIAL_ACTION = "tutorial_action";
    public const string EVENT_BATTLE_ACTION = "campaign_battle";
    public const string EVENT_BATTLE_TANKS = "campaign_battle_tanks";

    // Keys
    public const string KEY_LEVEL = "level";
    public const string KEY_WORLD = "world";
    public const string KEY_CAMPAIGN = "campaign";
    public const string KEY_VICTORY = "victory";
    
    /// <summary>
    /// SetVariant and SetPlaytime add these two entries to every event built through the args
    /// constructor.
    /// </summary>
    public const string PARAM_VARIANT = "variant";
    public const string PARAM_PLAYTHROUGH_TIME = "playthrough_time_sec";
    public const string PARAM_CAMPAIGN_ID = "campaign_id";
    public const string PARAM_WORLD_ID = "world_id";
    public const string PARAM_LEVEL_ID = "level_id";
    public const string PARAM_LEVEL_NAME = "level_name";

    public const string PARAM_DIFFICULTY = "difficulty";
	public const string VALUE_DIFFICULTY_EASY = "easy";
	public const string VALUE_DIFFICULTY_NORMAL = "normal";
	public const string VALUE_DIFFICULTY_HARD = "hard";

    public const string PARAM_TUTORIAL_NAME = "tutorial_name";
    
    public const string PARAM_CURRENCY_TYPE = "in_game_currency_type";
    public const string PARAM_CURRENCY_AMOUNT = "in_game_currency_amount"; //only added on change
    public const string PARAM_CURRENCY_TOTAL = "in_game_currency_total";

    public const string PARAM_TUTORIAL_STEP = "tutorial_step";

    public const string PARAM_ACTION = "action";
	
    public const string VALUE_ACTION_START = "start";
    public const string VALUE_ACTION_COMPLETE = "complete";
    public const string VALUE_ACTION_FAIL = "fail";
    public const string VALUE_ACTION_QUIT = "quit";
	
    public const string PARAM_SOURCE_TYPE = "source_type";
	
    // Add more source types here as you pass in telemetry for currency increases...
    public const string VALUE_SOURCE_TYPE_LEVEL_REWARD = "level_reward";
    public const string VALUE_SOURCE_TYPE_PRODUCTION_COST = "production_cost";
    public const string VALUE_SOURCE_TYPE_BATTLE_COST = "battle_cost";
    public const string VALUE_SOURCE_TYPE_EVOLVE_COST = "evolve_cost";
    public const string VALUE_SOURCE_TYPE_POWERUP_COST = "powerup_cost";
	
    public const string PARAM_SOURCE_ID = "source_id";
    public const string PARAM_ITEM = "item";
    public const string PARAM_ITEM_LEVEL = "item_level";
    public const string PARAM_TIME_SPENT = "time_spent";
	 
 	public const string PARAM_PLAYER_UNITS = "player_units";
	public const string PARAM_PLAYER_UNITS_EXTRA = "player_units_extra";
	public const string PARAM_TANKS_DESTROYED = "enemy_tanks_destroyed";
	public const string PARAM_TANK_TYPES_DESTROYED = "tank_types_destroyed";
	public const string PARAM_TANK_TYPES_DESTROYED_EXTRA = "tank_types_destroyed_extra";
	
	public const string PARAM_AMOUNT = "amount";
	public const string PARAM_STARS = "stars";
	public const string PARAM_TRANSACTION_ID = "transaction_id";
	public const string PARAM_BATTLE_ID = "battle_id";
    public const string DEFAULT_AB_VARIANT = "";

    // This is for Pops so they can be pushed through to Cortex. On our side, these are stored as "gameplayevent". In order
    // to maintain the naming conventions in Cortex, we need to convert them here. 
    public static string CurrencyTypeConversion( string key )
    {
        // Matching is exact and case-sensitive: "MANA" gives "funds", while "mana", null or any
        // other key falls through to "unknown".
        switch( key )
        {
            case "MANA": return "funds";
            case "ENERGY_PVE": return "fuel";
            case "CRYSTALS": return "gold";
        }
        return "unknown";
    }

    /// <summary>
    /// Entries are added in a fixed order: variant and playthrough time first, then every args
    /// pair. The caller must therefore supply all event-specific parameters. Args must not be null,
    /// because AddParamsFromArgs enumerates it.
    /// </summary>
    public GameplayTelemetryEvent( string name, Dictionary<string, object> args ) 
    {
        EventName = name;
        SetVariant();
        SetPlaytime();
        AddParamsFromArgs( args );
        EventType = TelemetryEventTypes.GAMEPLAY;
	}

    /// <summary>
    /// Adds no entries, so the caller sets the name, type and keys, as BattleResult does.
    /// </summary>
    public GameplayTelemetryEvent()
    {

    }

    /// <summary>
    /// Needs args entries levelKey, worldKey and campaignKey as strings and won as a bool. A
    /// missing entry throws KeyNotFoundException, and a won value that is not a boxed bool fails
    /// the cast.
    /// </summary>
    public static GameplayTelemetryEvent BattleResult( Dictionary<string, object> args )
    {
        GameplayTelemetryEvent evt = new GameplayTelemetryEvent();
        evt.EventName = EVENT_BATTLE_RESULT;
        evt.EventType = TelemetryEventTypes.GAMEPLAY;
        evt.KeyValues.Add( KEY_LEVEL, (string) args["levelKey"] );
        evt.KeyValues.Add( KEY_WORLD, (string) args["worldKey"] );
        evt.KeyValues.Add( KEY_CAMPAIGN, (string) args["campaignKey"] );
        evt.KeyValues.Add( KEY_VICTORY, (bool) args["won"] );
        return evt;
    }

    /// <summary>
    /// Goes through the args constructor, so the payload gets variant and playthrough time plus
    /// every pair in args.
    /// </summary>
    public static GameplayTelemetryEvent CurrencyChange( Dictionary<string, object> args )
    {
        GameplayTelemetryEvent evt = new GameplayTelemetryEvent( EVENT_IN_GAME_CURRENCY_CHANGE, args );
        return evt;
    }

    void AddParamsFromArgs( Dictionary<string, object> args )
    {
        foreach( KeyValuePair<string, object> p in args )
        {
            KeyValues.Add( p.Key, p.Value );
        }
    }

    void SetVariant()
    {
        KeyValues.Add( PARAM_VARIANT, string.Empty );
    }

    void SetPlaytime()
    {
        // Seconds are floored, so 125.9 s of real time since startup is sent as 125.
        // realtimeSinceStartup ignores Time.timeScale.
        KeyValues.Add( PARAM_PLAYTHROUGH_TIME, Mathf.FloorToInt( Time.realtimeSinceStartup ) );
    }
}
