/*
 * Turns a batch of events into a JSON payload and starts a POST of it to TelemetryNamespace
 * through Client, with TelemetryCompleted and the payload stored in the WebRequestState.
 */
using Prilalio.Events;
using Prilalio.Json;
using Prilalio.Networking;

public class TelemetryWebRequestHandler : WebRequestHandler
{
    #region Constants

    public const string TelemetryNamespace = "golden_girls";

    #endregion

    public void SendTelemetry(TelemetryEvent[] events, StandardTelemetryTracker telemetry)
    {
        JSONObject payload = TelemetryJSONHelper.GetPayloadJSON(events);

        StartWebRequest(new WebRequestState(QueuedEventManager.QueuedEventType.TelemetryCompleted, Client.RaiseRequest(WebRequestVerbs.POST, TelemetryNamespace, payload), payload));
    }
}
