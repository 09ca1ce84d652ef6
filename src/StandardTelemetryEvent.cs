/// <summary>
/// Builds the session-level telemetry events: a game start, an exit, a login and an account
/// creation. Each static factory creates a fresh instance, sets EventName from the EVENT_ constants
/// and fills KeyValues from the KEY_ and VALUE_ constants, so the sent strings are defined in one
/// place. StartGame(true) gives loadtype "cold" and StartGame(false) gives "hot"; ExitGame(true,
/// 90) gives exit_type "suspend" with session_length 90, while ExitGame(false, 90) gives "exit".
/// Login and CreateAccount carry no key values. Because each Add runs on a new object, no key can
/// already exist.
/// </summary>
public class StandardTelemetryEvent : TelemetryEvent
{
    #region Constants

    public const string EVENT_START_GAME = "start_game";
    public const string EVENT_EXIT_GAME = "exit_game";
    public const string EVENT_LOGIN = "login_game";
    public const string EVENT_CREATE_ACCOUNT = "create_account";

    public const string KEY_LOADTYPE = "loadtype";
    public const string KEY_EXIT_TYPE = "exit_type";
    public const string KEY_SESSION_LENGTH = "session_length";

    public const string VALUE_LOAD_HOT = "hot";
    public const string VALUE_LOAD_COLD = "cold";
    public const string VALUE_EXITTYPE_SUSPEND = "suspend";
    public const string VALUE_EXITTYPE_EXIT = "exit";
    #endregion

    public StandardTelemetryEvent()
    {
    }

    #region Public methods

    public static StandardTelemetryEvent StartGame(bool cold)
    {
        var newEvent = new StandardTelemetryEvent();
        newEvent.EventName = EVENT_START_GAME;
        string loadType = cold ? VALUE_LOAD_COLD : VALUE_LOAD_HOT ;
        newEvent.KeyValues.Add(KEY_LOADTYPE, loadType);
        return newEvent;
    }

    public static StandardTelemetryEvent ExitGame(bool suspend, int length)
    {
        var newEvent = new StandardTelemetryEvent();
        newEvent.EventName = EVENT_EXIT_GAME;
        string exitType = suspend ? VALUE_EXITTYPE_SUSPEND : VALUE_EXITTYPE_EXIT;
        newEvent.KeyValues.Add(KEY_EXIT_TYPE, exitType);
        newEvent.KeyValues.Add(KEY_SESSION_LENGTH, length);
        return newEvent;
    }

    public static StandardTelemetryEvent Login()
    {
        var newEvent = new StandardTelemetryEvent();
        newEvent.EventName = EVENT_LOGIN;
        return newEvent;
    }

    public static StandardTelemetryEvent CreateAccount()
    {
        var newEvent = new StandardTelemetryEvent();
        newEvent.EventName = EVENT_CREATE_ACCOUNT;
        return newEvent;
    }
    #endregion
}
