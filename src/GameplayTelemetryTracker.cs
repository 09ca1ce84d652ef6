/*
 * Translates gameplay events raised on QueuedEventManager into telemetry records and requeues them
 * as QueueTelemetryEvent events under the key "event". Start subscribes five handlers and
 * OnDestroy removes the same five, so the two lists must stay in step when a type is added or
 * dropped. Each handler ignores the incoming event type and passes its args dictionary to a
 * GameplayTelemetryEvent, either through the constructor with a fixed event name or through a
 * factory method. BattleResult is static, so it can be called without an instance of this
 * component.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;

public class GameplayTelemetryTracker : MonoBehaviour
{
    #region Monobehaviour methods

    public void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Telemetry_StartTutorialStep, OnStartTutorial);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Telemetry_CompleteTutorialStep, OnCompleteTutorial);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Telemetry_ResourceAmountChanged, OnResourceChange);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Telemetry_BattleAction, OnBattleAction);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Telemetry_BattleTanks, OnBattleTanks);
    }

    private void OnBattleTanks(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", new GameplayTelemetryEvent("campaign_battle_tanks", args));
    }

    private void OnBattleAction(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", new GameplayTelemetryEvent("campaign_battle", args));

    }

    private void OnResourceChange(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // Resource changes go through the CurrencyChange factory rather than the constructor, so
        // the event name comes from that factory and not from this class.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", GameplayTelemetryEvent.CurrencyChange(args));
    }

    private void OnCompleteTutorial(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // Both tutorial handlers use the same name "tutorial_action", so a step start and a step
        // completion differ only by what their args carry.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", new GameplayTelemetryEvent("tutorial_action", args));
    }

    private void OnStartTutorial(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", new GameplayTelemetryEvent("tutorial_action", args));
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Works with no listener registered, because it queues its event directly instead of reacting
    /// to a QueuedEventManager event.
    /// </summary>
    public static void BattleResult(Dictionary<string, object> args)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", GameplayTelemetryEvent.BattleResult(args));
    }
    #endregion

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Telemetry_StartTutorialStep, OnStartTutorial);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Telemetry_CompleteTutorialStep, OnCompleteTutorial);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Telemetry_ResourceAmountChanged, OnResourceChange);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Telemetry_BattleAction, OnBattleAction);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Telemetry_BattleTanks, OnBattleTanks);
    }
}
