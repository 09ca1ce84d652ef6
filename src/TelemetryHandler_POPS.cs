/*
 * Telemetry handler that drains the queue into a batch and sends it through
 * TelemetryWebRequestHandler with Tracker's identity, using the WebRequestClient assigned to
 * Client.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TelemetryHandler_POPS : MonoBehaviour, ITelemetryHandler
{
    #region Public

    public bool SendTelemetryInEditor = false;
    public WebRequestClient Client;
    public StandardTelemetryTracker Tracker;

    #endregion

    private object _telemetrySendMutex = new object();
    private TelemetryWebRequestHandler _requestHandler = new TelemetryWebRequestHandler();

    #region ITelemetryHandler members

    public void SendTelemetry(Queue<TelemetryEvent> events)
    {
        // Sending is skipped in the editor unless SendTelemetryInEditor is set, until
        // Tracker.ReadyToSend is true, or when the queue is empty; skipped events stay queued for
        // the next call.
        bool okayToSend = !(Application.isEditor && !SendTelemetryInEditor);

        okayToSend &= Tracker.ReadyToSend();
        okayToSend &= events.Count > 0;

        if (okayToSend)
        {
            lock (_telemetrySendMutex)
            {
                var sendEvents = events.ToArray();
                events.Clear();
                Debug.Log(String.Format("Sending {0} telemetry events", sendEvents.Length));

                _requestHandler.Client = Client;
                _requestHandler.SendTelemetry(sendEvents, Tracker);
            }
        }
    }
    #endregion
}
