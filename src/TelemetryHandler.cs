/*
 * Interface for sending a queued batch of telemetry events, plus enums for the event and handler
 * kinds.
 */
using System.Collections.Generic;

public interface ITelemetryHandler
{
    void SendTelemetry(Queue<TelemetryEvent> events);
}

public enum TelemetryEventTypes
{
    STANDARD,
    GAMEPLAY
}

public enum TelemetryHandlerTypes
{
    NONE,
    PRILALIO_SDK,
    LOG_DUMP
}
