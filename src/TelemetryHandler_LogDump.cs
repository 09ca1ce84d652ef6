/*
 * Telemetry handler that copies the queue into an array, clears it, and, when anything was queued,
 * logs the count and the JSON payload built by TelemetryJSONHelper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TelemetryHandler_LogDump : MonoBehaviour, ITelemetryHandler
{
    #region ITelemetryHandler members
    public void SendTelemetry(Queue<TelemetryEvent> events)
    {
        var sendEvents = events.ToArray();
        events.Clear();
        if (sendEvents.Length > 0)
        {
            Debug.Log(String.Format("Logging {0} telemetry events", sendEvents.Length));
            var payload = TelemetryJSONHelper.GetPayloadJSON(sendEvents);
            Debug.Log(payload.ToString());
        }
    }
    #endregion
}
