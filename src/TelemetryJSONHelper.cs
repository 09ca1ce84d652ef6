using System;
using System.Globalization;
using Prilalio.Json;
using UnityEngine;

public class TelemetryJSONHelper {
    #region Public methods

    public static JSONObject GetPayloadJSON(TelemetryEvent[] events)
    {
        var payload = new JSONObject();

        var data = new JSONObject(JSONObject.Type.ARRAY);
        foreach (var e in events)
        {
            TelemetryJSONHelper.SetEventJSON(e, data);
        }
        payload.AddField("data", data);
        return payload;
    }

    public static void SetMetadata(JSONObject payload, StandardTelemetryTracker tracker)
    {
        // The metadata values come straight from the tracker fields, so they follow the same null
        // rules as ReadyToSend.
        var meta = new JSONObject(JSONObject.Type.ARRAY);
        
        //TELEMETRY_SPEC: Populate 'meta' property of HTTP Post call
        meta.AddField("paradox_account_id", tracker.AccountId);
        meta.AddField("universe", tracker.Universe);
        meta.AddField("user_id", tracker.UserId);
        meta.AddField("application_session_id", tracker.ApplicationSessionId);
        meta.AddField("application_version", tracker.ApplicationVersion);
        payload.AddField("meta", meta);
    }

    public static void SetEventJSON(TelemetryEvent e, JSONObject data)
    {
        JSONObject eventData = new JSONObject();
        
        //TELEMETRY_SPEC: Populate 'timestamp' property of each 'event' of HTTP Post call
        eventData.AddField("timestamp", e.Timestamp.ToString("o", CultureInfo.InvariantCulture));
        //TELEMETRY_SPEC: Populate 'event' property of each 'event' of HTTP Post call
        eventData.AddField("event", e.EventName);

        // Each key/value becomes its own one-field object in an array, not a field on a single
        // object.
        JSONObject keyValues = new JSONObject(JSONObject.Type.ARRAY);
        foreach(var keyValue in e.KeyValues)
        {
            string k = keyValue.Key;
            string v = keyValue.Value.ToString();
            
            JSONObject kv = new JSONObject();

            //TELEMETRY_SPEC: Populate 'key_values' property of each 'event' of HTTP Post call
            kv.AddField(k, v);
            keyValues.list.Add(kv);
        }
        eventData.AddField("key_values", keyValues);

        data.list.Add(eventData);
    }

    #endregion
}
