/*
 * Collects gameplay telemetry events into a queue and hands that queue to a chosen handler on a
 * timer and at quit. Awake subscribes to QueueTelemetryEvent and sets Instance, and Start picks
 * the handler component on the same GameObject according to GameplayTelemetryHandler; the handlers
 * drain the queue themselves. Events whose EventType is not GAMEPLAY are dropped when received.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;
using UnityEngine.UI;

public class TelemetryManager : MonoBehaviour {

    #region Public parameters

    public bool SendPeriodically = true;
    public bool SendOnExit = true;
    public bool SendInEditor = true;
    public bool SendOnDevice = true;

    public float PollingInterval = 10f;
    private float _timeUntilNextPolling;
    #endregion

    public GameplayTelemetryTracker GameplayTracker;

    // Handler properties
    public TelemetryHandlerTypes GameplayTelemetryHandler;
    private ITelemetryHandler _gameplayTelemetryHandler;

    #region Internal parameters

    private static TelemetryManager _instance;

    private Queue<TelemetryEvent> _pendingGameplayEvents = new Queue<TelemetryEvent>();
    
    #endregion

    #region Public methods/properties
    public static TelemetryManager Instance
    {
        get { return _instance; }
    }

    public Queue<TelemetryEvent> PendingGameplayEvents
    {
        get { return _pendingGameplayEvents; }
    }
    
    #endregion

    public void Awake()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, OnQueueTelemetryEvent);
        _timeUntilNextPolling = PollingInterval;
        _instance = this;
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, OnQueueTelemetryEvent);
    }

    public void OnQueueTelemetryEvent(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // The "event" entry must hold a TelemetryEvent; any other value makes this cast throw.
        var newEvent = (TelemetryEvent)args["event"];

        if (newEvent.EventType == TelemetryEventTypes.GAMEPLAY)
        {
            PendingGameplayEvents.Enqueue(newEvent);
        }
    }
    
    public void Start()
    {
        DontDestroyOnLoad(gameObject);
        _gameplayTelemetryHandler = GetHandlerByType(GameplayTelemetryHandler);
    }

    private ITelemetryHandler GetHandlerByType(TelemetryHandlerTypes type)
    {
        // Only PRILALIO_SDK and LOG_DUMP map to a component; any other type yields null, and
        // Update then logs an error each interval.
        if (type == TelemetryHandlerTypes.PRILALIO_SDK)
        {
            return gameObject.GetComponent<TelemetryHandler_PRILALIO_SDK>();
        }
        if (type == TelemetryHandlerTypes.LOG_DUMP)
        {
            return gameObject.GetComponent<TelemetryHandler_LogDump>();
        }
        return null;
    }

    public void Update()
    {
        // Both SendPeriodically and SendOnDevice must be true for the timer to run; otherwise it
        // does not count down at all.
        bool shouldSend = SendPeriodically;
        shouldSend &= SendOnDevice;
        if (shouldSend)
        {
            _timeUntilNextPolling -= Time.deltaTime;
            if (_timeUntilNextPolling <= 0)
            {
                if (_gameplayTelemetryHandler != null)
                {
                    _gameplayTelemetryHandler.SendTelemetry(PendingGameplayEvents);
                }
                else
                {
                    Debug.LogError("tried to send gameplay telemetry but no handler is specified");
                }
                // Adding the interval instead of resetting keeps the cadence: at 10 seconds with
                // the timer at -0.3, the next send comes 9.7 seconds later.
                _timeUntilNextPolling += PollingInterval;
            }
        }
    }

    private void OnApplicationQuit()
    {
        bool shouldSend = SendOnExit;
        shouldSend &= SendOnDevice;
        // The exit send is started before PrilalioFacade.Shutdown, which runs whether or not
        // anything was sent.
        if (shouldSend && _gameplayTelemetryHandler != null)
        {
            _gameplayTelemetryHandler.SendTelemetry(PendingGameplayEvents);
        }
        PrilalioFacade.Shutdown();
    }
}
