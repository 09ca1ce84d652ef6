/*
 * Drives the boot screen: it waits for readiness signals delivered as queued events and advances a
 * progress bar as they arrive. It then waits for a touch and sends the player to the menu or into
 * the first tutorial battle. Each readiness handler sets its flag, bumps the bar and calls
 * IsEverythingReady, and SetReady moves _state from Loading to WaitForPress at most once. OnTouch
 * acts only in WaitForPress and leaves the screen in Done, while a fatal login warning moves it to
 * Error, which blocks both. With WaitForGameSparks off, Init calls SetReady at once and Update
 * animates the bar on a timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Events;
using Prilalio.AdjustSdk;
using UnityEngine.SceneManagement;
using System.Text;

public class StartupLogic : MonoBehaviour
{
    /// <summary>
    /// Six steps match the six handlers that call IncrementProgressBar: the five OnGameSparks*
    /// handlers plus OnAssetLoaderReady. OnPopsSessionStarted does not advance the bar.
    /// </summary>
    public const int NumLoadingSteps = 6;
    /// <summary>
    /// Start reads this to decide which listeners to register and OnDestroy reads it to decide
    /// which to remove. It must keep the same value between the two so both calls cover the same
    /// set.
    /// </summary>
    public bool WaitForGameSparks = true;
    /// <summary>
    /// Honoured only in the editor, because OnTouch forces it to false in builds.
    /// </summary>
    public bool SkipIntroCombatTutorial = true;
    public UnityEngine.UI.Text WarningLabel;
    public UnityEngine.UI.Text VersionLabel;
    public GameObject ProgressBar;
    public GameObject TouchToStart;
    public bool EnableConsoleOutput = false;

    private bool _gameSparksConnected = false;
    private bool _gameSparksAuthenticated = false;
    private bool _popSessionStarted = false; 
    private bool _contentIsSynced = false;
    private bool _configIsSynced = false;
    private bool _languageIsSynced = false;
    private UnityEngine.UI.Slider _progressBarSlider = null;
    private bool _assetLoaderIsready = false;

    /// <summary>
    /// The number of seconds the timer-driven bar in Update takes to go from 0 to 1.
    /// </summary>
    private const float _waitTimeForNoGameSparks = 3f;
    private float _fakeProgress = 0;
    /// <summary>
    /// OnLostConnection sets this so that OnEstablishedConnection clears the warning only after a
    /// loss was reported.
    /// </summary>
    private bool _waitingForReconnection = false;

    /// <summary>
    /// The screen stays in Loading until every flag is set, then in WaitForPress until the touch,
    /// then moves to Done. Error comes from a fatal warning and stops both SetReady and OnTouch.
    /// </summary>
    private enum State
    {
        Loading,
        WaitForPress,
        Done,
        Error,
        Count
    }
    private State _state = State.Loading;

    private bool IsEverythingReady()
    {
        // All seven flags must be true, including the Pops session, which does not count toward
        // the progress bar. A single false flag keeps the screen loading.
        var result = _gameSparksConnected;
        result &= _gameSparksAuthenticated;
        result &= _contentIsSynced;
        result &= _configIsSynced;
        result &= _languageIsSynced;
        result &= _assetLoaderIsready;
        result &= _popSessionStarted;

        // The status report is built on every call, even when EnableConsoleOutput is false. When
        // enabled, it logs one line per flag, such as "Config Sync : NO".
        StringBuilder builder = new StringBuilder();
        appendReady(builder, _gameSparksConnected, "Game Sparks Connected");
        appendReady(builder, _gameSparksAuthenticated, "Game Sparks Authenticated");
        appendReady(builder, _contentIsSynced, "Content Sync");
        appendReady(builder, _configIsSynced, "Config Sync");
        appendReady(builder, _languageIsSynced, "Language Sync");
        appendReady(builder, _assetLoaderIsready, "Asset Preloading completed");
        appendReady(builder, _popSessionStarted, "Pops session");
        if (EnableConsoleOutput) Debug.Log(builder.ToString());
        return result;
    }

    private void appendReady(StringBuilder sb, bool status, string name)
    {
        sb.AppendLine(name + " : " + (status ? "YES" : "NO"));
    }


    void Start()
    {
        // Stops the device screen from dimming while the boot screen waits.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Touch, OnTouch);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SetLoginWarning, OnSetLoginWarning);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.AssetLoaderReady, OnAssetLoaderReady);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleInit_Complete, OnBattleInit_Complete);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.LostConnection, OnLostConnection);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.EstablishedConnection, OnEstablishedConnection);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PopsStartSession, OnPopsSessionStarted);

        // The five sync and auth listeners are registered only in this mode. Without them those
        // flags stay false and IsEverythingReady can never pass, so Init calls SetReady directly
        // instead.
        if (WaitForGameSparks)
        {
            QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.GameSparksAvailabilityChange, OnGameSparksReady);
            QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.GameSparksAuthentication, OnGameSparksAuth);
            QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.GameSparksSyncedConfig, OnGameSparksConfig);
            QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.GameSparksSyncedContent, OnGameSparksContent);
            QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.GameSparksSyncedLanguage, OnGameSparksLanguage);
        }
        Init();
    }
    void OnEstablishedConnection(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // Clears the warning only if a loss was recorded, so a connection event during normal
        // start-up leaves other warnings showing.
        if(_waitingForReconnection)
        {
            if(WarningLabel != null)
            {
                WarningLabel.text = string.Empty;
                WarningLabel.gameObject.SetActive(false);
            }
            _waitingForReconnection = false;
        }
    }
    void OnLostConnection(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // The warning is queued without a fatal entry, so OnSetLoginWarning shows it but start-up
        // is not stopped.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetLoginWarning, "message",      
            "Error: Network unavailable, please check your connection or contact your administrator." );
        _waitingForReconnection = true;
    }
    void OnAssetLoaderReady(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        _assetLoaderIsready = true;
        IncrementProgressBar();
        if (IsEverythingReady())
        {
            SetReady();
        }
    }

    void Init()
    {
        if (ProgressBar != null)
        {
            ProgressBar.SetActive(true);
            _progressBarSlider = ProgressBar.GetComponentInChildren<UnityEngine.UI.Slider>();
            // Each loading step later adds 1/NumLoadingSteps to this starting value of 0.
            _progressBarSlider.value = 0;
        }

        if (TouchToStart != null)
        {
            TouchToStart.SetActive(false);
        }

        // Skips waiting entirely: SetReady runs now, hiding the bar that was just shown and
        // showing the touch prompt.
        if (!WaitForGameSparks)
        {
            SetReady();
        }

        // Update Version Label
        VersionLabel.text = AssetHelpers.GetVersionLabelString();
        WarningLabel.text = string.Empty;

        AdjustSdkBridge.InitializeAdjustSdk();
    }

    void OnSetLoginWarning(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // Needs a message entry. The fatal entry is optional, and only a true value moves the
        // screen to Error, after which SetReady only logs and touches are ignored.
        string message = (string)args["message"];
        WarningLabel.gameObject.SetActive(true);
        WarningLabel.text = message;
        
        if(args.ContainsKey("fatal"))
        {
            // There was an error somewhere, this stops the start up process
            if ((bool)args["fatal"])
            {
                _state = State.Error;
            }
        }
    }

    void Update()
    {
        if (!WaitForGameSparks)
        {
            // Adds deltaTime/3 each frame, so the value reaches 1 after about three seconds and
            // keeps growing after that.
            _fakeProgress += Time.deltaTime / _waitTimeForNoGameSparks;
            if (_progressBarSlider != null)
            {
                _progressBarSlider.value = _fakeProgress;
            }
        }
    }

    void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Touch, OnTouch);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SetLoginWarning, OnSetLoginWarning);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.AssetLoaderReady, OnAssetLoaderReady);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleInit_Complete, OnBattleInit_Complete);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.LostConnection, OnLostConnection);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.EstablishedConnection, OnEstablishedConnection);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PopsStartSession, OnPopsSessionStarted);

        // Mirrors the conditional registration in Start.
        if (WaitForGameSparks)
        {
            QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.GameSparksAvailabilityChange, OnGameSparksReady);
            QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.GameSparksAuthentication, OnGameSparksAuth);
            QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.GameSparksSyncedConfig, OnGameSparksConfig);
            QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.GameSparksSyncedContent, OnGameSparksContent);
    		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.GameSparksSyncedLanguage, OnGameSparksLanguage);
        }
    }

    /// <summary>
    /// This is a coroutine, so it waits only when started with StartCoroutine and then loads the
    /// Menu scene.
    /// </summary>
    IEnumerator WaitAndSwitchToGame(float delay)
    {
        yield return new WaitForSeconds(delay);
        SwitchScene("Menu");
    }

    void IncrementProgressBar()
    {
        if (_progressBarSlider != null)
        {
            // Each call adds one step, so six calls take a bar that starts at 0 to 1. A handler
            // that fires again adds a further step.
            _progressBarSlider.value += 1f / NumLoadingSteps;
        }
    }

    void OnGameSparksLanguage(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _languageIsSynced = true;
        IncrementProgressBar();

        if (IsEverythingReady())
        {
            SetReady();
        }
    }


    void OnGameSparksConfig(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _configIsSynced = true;
        IncrementProgressBar();

        if (IsEverythingReady())
        {
            SetReady();
        }
    }

    void OnGameSparksContent(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _contentIsSynced = true;
        IncrementProgressBar();

        if (IsEverythingReady())
        {
            SetReady();
        }
    }

    void OnGameSparksAuth(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Copies the flag from the event rather than setting it to true, so an event reporting
        // failure keeps the screen not ready, or returns it to not ready.
        _gameSparksAuthenticated = (bool)args["authenticated"];
        IncrementProgressBar();

        if (IsEverythingReady())
        {
            SetReady();
        }
    }

    void OnGameSparksReady( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // Availability can change more than once, and a later false makes IsEverythingReady fail
        // again. A true that arrives after SetReady already ran calls it from WaitForPress, where
        // it only logs an error.
        _gameSparksConnected = (bool)args["available"];
        IncrementProgressBar();

        if (IsEverythingReady())
        {
            SetReady();
        }
    }

    void OnPopsSessionStarted( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // A missing success entry counts as a failed session. This handler does not advance the
        // progress bar.
        _popSessionStarted = args.ContainsKey("success") && (bool)args["success"];
        if ( IsEverythingReady() )
        {
            SetReady();
        }
    }

    void SwitchScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }

    void SetReady()
    {
        // Guards against repeat calls: after the first call, or in Error, it only logs a message
        // such as "Trying to set ready from state: WaitForPress".
        if (_state == State.Loading)
        {
            _state = State.WaitForPress;

            if (ProgressBar != null)
            {
                ProgressBar.SetActive(false);
            }

            if (TouchToStart != null)
            {
                TouchToStart.SetActive(true);
                // The warning label is cleared only when a touch prompt exists.
                WarningLabel.text = string.Empty;
                WarningLabel.gameObject.SetActive(false);
            }

            // Announces InitializationReady through ImmediateEventManager rather than the queued
            // manager used elsewhere in this class.
            ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.InitializationReady);
        }
        else
        {
            Debug.LogError(string.Format("Trying to set ready from state: {0}", _state.ToString()));
        }
    }

    public void OnTouch( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // Touches in Loading, Done or Error are ignored.
        switch (_state)
        {
            case State.WaitForPress:
                {
                    if (!Application.isEditor)
                    {
                        // If we are not in the editor, forcibly disable SkipIntroCombatTutorial.
                        // It shouldn't be in any build and the Editor has it default to true due to many instances of
                        // OnDesktop. But we should for certain do the control here.
                        SkipIntroCombatTutorial = false;
                    }

                    // If we have completed the intro tutorials, go to the main menu
                    if (TutorialHelpers.IsTutorialCompleted("TUTORIAL_COMBAT_01") || SkipIntroCombatTutorial)
                    {
                        SwitchScene("Menu");
                    }
                    else // You haven't completed the intro tutorials, go to the first one
                    {
                        // Sets the first tutorial level, world and campaign as current before the
                        // battle is requested.
                        GameData.Player.CurrentLevel = "TUTORIAL_01";
                        GameData.Player.CurrentWorld = "WORLD_TUTORIAL";
                        GameData.Player.CurrentCampaign = "CAMPAIGN_TUTORIAL";

                        // Reset first so it stays null when there is no entity data. Otherwise it
                        // lists every player entity id in order, so three entities give a
                        // three-element array.
                        GameData.Player.CurrentLevelUnits = null;
                        var playerModels = GameData.Player.GetAllEntityData();
                        if (playerModels != null)
                        {
                            GameData.Player.CurrentLevelUnits = new string[playerModels.Count];
                            for(int i = 0; i < playerModels.Count; ++i)
                            {
                                GameData.Player.CurrentLevelUnits[i] = playerModels[i].Id;
                            }
                        }

                        // The levelKey, worldKey and campaignKey names match those that
                        // GameplayTelemetryEvent.BattleResult reads from its args. The battle
                        // starts through the queued BattleInit event, and OnBattleInit_Complete
                        // switches scene when the reply arrives.
                        var eventData = new Dictionary<string, object>();
                        eventData.Add("levelKey", GameData.Player.CurrentLevel);
                        eventData.Add("worldKey", GameData.Player.CurrentWorld);
                        eventData.Add("campaignKey", GameData.Player.CurrentCampaign);
                        eventData.Add("entities", GameData.Player.CurrentLevelUnits);
                        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.BattleInit, eventData);
                    }

                    // Set on both paths so that a second touch cannot start another scene change
                    // or battle.
                    _state = State.Done;
                }
                break;
        }
    }

    public void OnBattleInit_Complete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Needs a boolean success entry. A failed battle set-up falls back to the Menu scene, and
        // this listener responds in any state.
        var success = (bool)args["success"];
        if (success)
        {
            SwitchScene("Ingame");
        }
        else
        {
            SwitchScene("Menu");
        }
    }
}
