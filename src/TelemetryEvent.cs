/*
 * Base telemetry record holding a name, a type and key values, stamped with the local DateTime.Now
 * when constructed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TelemetryEvent
{
    public DateTime Timestamp;
    public string EventName;
    public TelemetryEventTypes EventType;
    public Dictionary<string, object> KeyValues = new Dictionary<string, object>();

    public TelemetryEvent()
    {
        Timestamp = DateTime.Now;
    }
}
