/*
 * Telemetry handler that converts queued events into a PRILALIO.SDK.Telemetry.Builder batch and
 * sends it with PrilalioFacade.SendTelemetry. The queue is copied and cleared before the await, so
 * events queued while the send is in flight go into the next batch. SendTelemetry is async void,
 * so callers continue without waiting and cannot catch its exceptions; an unsuccessful result is
 * only logged as a warning, and the cleared events are not put back.
 */
using static PRILALIO.SDK;
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 4014

public class TelemetryHandler_PRILALIO_SDK : MonoBehaviour, ITelemetryHandler
{
    #region Public

    public GameplayTelemetryTracker GameplayTracker;
    public bool SendTelemetryInEditor = true;
    public bool DebugTelemetry = true;

    #endregion

    private object _telemetrySendMutex = new object();

    #region ITelemetryHandler members

    public async void SendTelemetry(Queue<TelemetryEvent> events)
    {
        if (Application.isEditor && !SendTelemetryInEditor)
            return;

        TelemetryEvent[] sendEvents = events.ToArray();
        if (sendEvents.Length > 0)
        {
            events.Clear();
            if (DebugTelemetry)
                Debug.Log($"Sending {sendEvents.Length} gameplay telemetry events");

            var builder = new PRILALIO.SDK.Telemetry.Builder();

            foreach (TelemetryEvent newEvent in sendEvents)
            {
                var prilalioEvent = builder.AddEvent(newEvent.EventName);
                foreach (KeyValuePair<string, object> pair in newEvent.KeyValues)
                {
                    // Every value is sent as its ToString text, since the builder's key values are
                    // string pairs; an int 90 becomes "90".
                    prilalioEvent.KeyValues.Add(new KeyValuePair<string, string>(pair.Key, pair.Value.ToString()));
                }
            }
            // In the editor with DebugTelemetry on, each prepared event is also logged with one
            // "key : value" line per entry.
            if (Application.isEditor && DebugTelemetry)
            {
                foreach (TelemetryEvent newEvent in sendEvents)
                {
                    String logContent = "Prepared telemetry data for " + newEvent.EventName + Environment.NewLine;
                    foreach (KeyValuePair<string, object> pair in newEvent.KeyValues)
                    {
                        logContent += pair.Key + " : " + pair.Value + Environment.NewLine;
                    }
                    Debug.Log(logContent);
                }
            }

            var result = await PrilalioFacade.SendTelemetry(builder);
            if (!result.Success)
                Debug.LogWarning("Something went wrong sending gameplay telemetry: " + result.Error.Raw);
        }
    }
    
    #endregion
}
