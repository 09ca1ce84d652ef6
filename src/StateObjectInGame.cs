/*
 * Runs a battle: each frame it advances the simulation unless a popup, a pause or game over stops
 * it, and hands each batch of consequences out in a queued Tick event. In the default ManualAuto
 * scheme a turn has two phases, Tick1 and Tick2. Between them it waits for playback to finish,
 * signalled by a PlaybackDone event, and on a player's turn for a valid target selection. Speed,
 * pause, auto mode and last-battle data are static, so they are shared with other code and outlive
 * the state object. Touch events become camera pan events, and once the game is over it requests
 * WaitForLevelComplete.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Events;

public class StateObjectInGame : StateObject
{
    public enum TimeScheme
    {
        Realtime,
        ManualAuto,

        Count
    }

    /// <summary>
    /// Realtime runs one whole simulation tick per playback; ManualAuto splits each tick around
    /// player input.
    /// </summary>
    public TimeScheme CurrentTimeScheme = TimeScheme.ManualAuto;
    private const float TurnBasedTurnTime = 1f;

    private static int _speedScale = 1;
    public static int SpeedScale { get { return _speedScale; } set { _speedScale = value; } }
    /// <summary>
    /// The speed scale multiplies the simulation's default tick rate, so scale 3 gives three times
    /// the default.
    /// </summary>
    public static int GetTicksPerSecond() { return Simulation.Constants.DefaultTicksPerSecond * _speedScale; }

    private static bool _paused = false;
    public static bool IsPaused { get { return _paused; } }

    private static bool _autoMode = false;
    public static bool IsAutoMode { get { return _autoMode; } }

    /// <summary>
    /// Set by PopupOpened and cleared by PopupClosed; while it is set, Update does nothing at all,
    /// including the game-over check.
    /// </summary>
    private bool _isPausedDueToPopups;
    /// <summary>
    /// True from the moment consequences are queued until PlaybackDone clears it; ticking waits on
    /// it unless a forfeit was requested.
    /// </summary>
    private bool _isPlayingBack;
    private bool _hasRequestedForfeit;
    private int _currentTick;
    /// <summary>
    /// Keeps the WaitForLevelComplete request to one per battle.
    /// </summary>
    private bool _hasRequestedLevelComplete;

    private List<Simulation.Action> _actions = new List<Simulation.Action>();
    /// <summary>
    /// True between turns: a new Tick1 phase only starts after Tick2 of the previous turn has run.
    /// </summary>
    private bool _finishedTick = true;
    /// <summary>
    /// _notifyPlayer lets PopulateSkillUI be sent once per turn. _waitingForPlayerInput holds Tick2
    /// back until a valid action is selected, auto mode is switched on or the battle is forfeited.
    /// </summary>
    private bool _waitingForPlayerInput;
    private bool _notifyPlayer = true;
    private List<Simulation.Consequence> _consequences;
    private static float _lastBattleStartedTime;
    public static float LastBattleStartedTime { get { return _lastBattleStartedTime; } }
    private static bool _lastBattleWasForfeit;
    public static bool LastBattleWasForfeit { get { return _lastBattleWasForfeit; } }
    private static string _lastBattleTelemetryId = string.Empty;
    public static string LastBattleTelemetryId { get { return _lastBattleTelemetryId; } set { _lastBattleTelemetryId = value; } }

    public override void Initialize(object data)
    {
        // Make sure we aren't paused at the start
        _paused = false;
        // Static fields survive between battles, so the forfeit flag from the previous battle is
        // reset here.
        _lastBattleWasForfeit = false;

        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TouchDown, new ImmediateEventManager.OnEvent(OnTouch));
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TouchMove, new ImmediateEventManager.OnEvent(OnTouch));
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TouchUp, new ImmediateEventManager.OnEvent(OnTouch));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PauseSimulation, new QueuedEventManager.OnEvent(OnPause));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ResumeSimulation, new QueuedEventManager.OnEvent(OnResume));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ToggleGameSpeed, new QueuedEventManager.OnEvent(OnToggleGameSpeed));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ToggleAutoManualMode, new QueuedEventManager.OnEvent(OnToggleAutoManualMode));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SelectTarget, new QueuedEventManager.OnEvent(OnSelectTarget));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PlaybackDone, new QueuedEventManager.OnEvent(OnPlaybackDone));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PopupOpened, new QueuedEventManager.OnEvent(OnPopup));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PopupClosed, new QueuedEventManager.OnEvent(OnPopup));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleForfeit, new QueuedEventManager.OnEvent(OnBattleForfeit));
        // Time.time counts seconds since the app started; the value is exposed through
        // LastBattleStartedTime.
        _lastBattleStartedTime = Time.time;

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetCameraMode, IngameCamera.CameraModeString, IngameCamera.CameraMode.Battle);
    }

    public override void Destroy()
    {
        // Removes the handlers Initialize added; each delegate is built anew but compares equal
        // because it has the same target and method.
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TouchDown, new ImmediateEventManager.OnEvent(OnTouch));
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TouchMove, new ImmediateEventManager.OnEvent(OnTouch));
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TouchUp, new ImmediateEventManager.OnEvent(OnTouch));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PauseSimulation, new QueuedEventManager.OnEvent(OnPause));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ResumeSimulation, new QueuedEventManager.OnEvent(OnResume));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ToggleGameSpeed, new QueuedEventManager.OnEvent(OnToggleGameSpeed));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ToggleAutoManualMode, new QueuedEventManager.OnEvent(OnToggleAutoManualMode));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SelectTarget, new QueuedEventManager.OnEvent(OnSelectTarget));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PlaybackDone, new QueuedEventManager.OnEvent(OnPlaybackDone));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PopupOpened, new QueuedEventManager.OnEvent(OnPopup));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PopupClosed, new QueuedEventManager.OnEvent(OnPopup));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleForfeit, new QueuedEventManager.OnEvent(OnBattleForfeit));
    }

    public override void Update()
    {
        if (!_isPausedDueToPopups)
        {
            // Pause and game over stop the simulation, but the game-over branch below still runs
            // while paused.
            if (!StateObjectInGame.IsPaused && !ClientState.Instance.Game.GameOver)
            {
                switch (CurrentTimeScheme)
                {
                    case StateObjectInGame.TimeScheme.Realtime:
                        UpdateRealtime();
                        break;

                    case StateObjectInGame.TimeScheme.ManualAuto:
                        UpdateManualAuto();
                        break;
                }
            }

            if (ClientState.Instance.Game.GameOver)
            {
                // Waits for playback of the last consequences to finish before leaving, unless a
                // forfeit skips the wait. The shared game object is passed on as the next state's
                // data.
                if (!_isPlayingBack || _hasRequestedForfeit)
                {
                    if (!_hasRequestedLevelComplete)
                    {
                        System.Collections.Generic.Dictionary<string, object> newArgs = new System.Collections.Generic.Dictionary<string, object>();
                        newArgs.Add("state", GameFlow.State.WaitForLevelComplete);
                        newArgs.Add("data", ClientState.Instance.Game);
                        Prilalio.Events.QueuedEventManager.QueueEvent(Prilalio.Events.QueuedEventManager.QueuedEventType.RequestFlowState, newArgs);

                        _hasRequestedLevelComplete = true;
                    }
                }
            }
        }
    }

    private void UpdateRealtime()
    {
        // Only one tick runs per playback; the next one waits for PlaybackDone.
        if (!_isPlayingBack)
        {
            DoTick();
        }
    }

    private void UpdateManualAuto()
    {
        Tick();
    }

    private void Tick()
    {
        // Phase one: when the previous turn is finished and no playback is running, Tick1 produces
        // the first consequences and playback starts. That normally makes the second block wait
        // until a later frame.
        if (!_isPlayingBack || _hasRequestedForfeit)
        {
            if (_finishedTick)
            {
                _finishedTick = false;

                // _actions is cleared only here, so Tick2 receives the same list Tick1 was given.
                _actions.Clear();
                _consequences = new List<Simulation.Consequence>();

                Simulation.TickHelpers.Tick1(ClientState.Instance.Game, _actions, _consequences);

                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Tick, "consequences", _consequences);

                _isPlayingBack = true;
            }
        }
        // Phase two runs once playback of phase one is done. On a player's turn the skill UI is
        // populated once and Tick2 is held until _waitingForPlayerInput is cleared; on other turns
        // Tick2 runs at once.
        if (!_isPlayingBack || _hasRequestedForfeit)
        {
            if (IsPlayerTurn() && _notifyPlayer)
            {
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PopulateSkillUI, "entityId", ClientState.Instance.Game.CurrentEntityId);
                _notifyPlayer = false;
                _waitingForPlayerInput = true;
            }

            // With a forfeit requested, both blocks ignore playback and input, so Tick1 and Tick2
            // can both run in the same frame.
            if (!_waitingForPlayerInput || _hasRequestedForfeit)
            {
                _consequences = new List<Simulation.Consequence>();

                Simulation.TickHelpers.Tick2(ClientState.Instance.Game, _actions, _consequences);

                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Tick, "consequences", _consequences);

                _isPlayingBack = true;
                // Resetting _finishedTick and _notifyPlayer lets the first frame after playback
                // begin a new turn with Tick1.
                _finishedTick = true;
                _notifyPlayer = true;
            }
        }
    }

    /// <summary>
    /// Auto mode leaves every turn to the simulation. Otherwise it is the player's turn only when
    /// the current entity exists, is not on the enemy team and can act.
    /// </summary>
    private bool IsPlayerTurn()
    {
        if (IsAutoMode)
        {
            return false;
        }

        Simulation.EntityState entityState = Simulation.EntityHelpers.GetEntityState(ClientState.Instance.Game, ClientState.Instance.Game.CurrentEntityId);

        if (entityState != null)
        {
            if (entityState.Team == Simulation.Team.Enemy)
            {
                return false;
            }

            if (!Simulation.EntityHelpers.CanEntityPerformAction(entityState))
            {
                return false;
            }

            return true;
        }

        return false;
    }

    private void DoTick()
    {
        _actions.Clear();
        List<Simulation.Consequence> consequences = new List<Simulation.Consequence>();

        Simulation.TickHelpers.Tick(ClientState.Instance.Game, _actions, consequences);

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Tick, "consequences", consequences);

        _isPlayingBack = true;
    }

    private void OnPause(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _paused = true;
    }

    private void OnResume(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _paused = false;
    }

    private void OnToggleGameSpeed(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        int newSpeedScale = StateObjectInGame.SpeedScale;
        // Cycles the scale 1, 2, 3 and back to 1, since (3 % 3) + 1 = 1; a scale set elsewhere to
        // 5 becomes (5 % 3) + 1 = 3.
        newSpeedScale = (newSpeedScale % 3) + 1;
        StateObjectInGame.SpeedScale = newSpeedScale;

        Prilalio.Events.QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.UpdateGameSpeed);
    }

    private void OnToggleAutoManualMode(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _autoMode = !_autoMode;

        // Turning auto on releases a pending wait for player input, so Tick2 can run without a
        // selection.
        if (_autoMode)
        {
            _waitingForPlayerInput = false;
        }

        // Updates the automanual state when changed, used to update the UI
        Prilalio.Events.QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.UpdateAutoManualMode);
    }

    private void OnTouch(ImmediateEventManager.ImmediateEventType type, Dictionary<string, object> args)
    {
        // Args must hold the world and last-world positions; InputHandler adds both to every touch
        // event.
        Vector3 worldPosition = (Vector3)args[InputHandler.WorldPositionString];
        Vector3 lastWorldPosition = (Vector3)args[InputHandler.LastWorldPositionString];

        switch (type)
        {
            case ImmediateEventManager.ImmediateEventType.TouchDown:
                {
                    // A press only starts a camera move and carries no deltas.
                    ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.MoveCameraBegin);
                }
                break;

            case ImmediateEventManager.ImmediateEventType.TouchMove:
                {
                    var newArgs = new Dictionary<string, object>();
                    // Pan deltas come from the ground-plane positions: moving from x 2 to x 5 at
                    // constant z sends deltaX 3 and deltaZ 0.
                    newArgs.Add("deltaX", worldPosition.x - lastWorldPosition.x);
                    newArgs.Add("deltaZ", worldPosition.z - lastWorldPosition.z);
                    ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.MoveCamera, newArgs);
                }
                break;

            case ImmediateEventManager.ImmediateEventType.TouchUp:
                {
                    var newArgs = new Dictionary<string, object>();
                    newArgs.Add("deltaX", worldPosition.x - lastWorldPosition.x);
                    newArgs.Add("deltaZ", worldPosition.z - lastWorldPosition.z);
                    ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.MoveCameraEnd, newArgs);
                }
                break;
        }
    }

    public void OnBattleForfeit(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        Simulation.ActionStruct playerAction = new Simulation.ActionStruct();

        // The forfeit is stored as a player action under the game's current action id.
        playerAction.Type = Simulation.Action.Type.Forfeit;
        playerAction.ActionId = ClientState.Instance.Game.CurrentAction;
        ClientState.Instance.Game.PlayerActions.Add(playerAction.ActionId, playerAction);

        _waitingForPlayerInput = false;
        _notifyPlayer = false;
        // _isPlayingBack is cleared and _hasRequestedForfeit is set, so Tick and the game-over
        // check no longer wait for playback or input.
        _isPlayingBack = false;
        _hasRequestedForfeit = true;
        _lastBattleWasForfeit = true;
        // The UI switches to WaitForLevelComplete immediately; the flow request from this class
        // follows only when Update finds the game over.
        Prilalio.Events.ImmediateEventManager.SendEvent(Prilalio.Events.ImmediateEventManager.ImmediateEventType.RequestUIState, "state", GameFlow.State.WaitForLevelComplete);
    }

    public void OnSelectTarget(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // The action is built from the selection arguments and the tick counter; an invalid action
        // is dropped and the turn keeps waiting for input.
        Simulation.ActionStruct playerAction = Simulation.ActionHelpers.CreatePlayerAction(ClientState.Instance.Game, _currentTick, args);

        if (Simulation.ActionHelpers.IsValidAction(ClientState.Instance.Game, playerAction))
        {
            ClientState.Instance.Game.PlayerActions.Add(playerAction.ActionId, playerAction);
            _waitingForPlayerInput = false;

            // The same selection args are queued back as AcceptAction.
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.AcceptAction, args);
        }
    }

    public void OnPlaybackDone(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Unblocks whichever phase was waiting on playback.
        _isPlayingBack = false;
    }

    public void OnPopup(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // One handler serves both events; whichever arrived last decides whether Update is
        // blocked.
        switch (type)
        {
            case QueuedEventManager.QueuedEventType.PopupOpened:
                _isPausedDueToPopups = true;
                break;

            case QueuedEventManager.QueuedEventType.PopupClosed:
                _isPausedDueToPopups = false;
                break;
        }
    }
}
